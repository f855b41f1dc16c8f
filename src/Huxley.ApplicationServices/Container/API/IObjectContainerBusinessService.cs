using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A container service whose container holds one business object, loaded by id or new.
    /// </summary>
    public interface IObjectContainerBusinessService<TContainerInterface> : IObjectContainerProcessService<TContainerInterface>
        where TContainerInterface : class, IObjectContainer
    {
        ICompositeObject<TContainerInterface> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);

        TContainerInterface GetContainerObjectById(int id);

        ICompositeObject<TContainerInterface> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions);

        TContainerInterface GetNewContainer();
    }
}
