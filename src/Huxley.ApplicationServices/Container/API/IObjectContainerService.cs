using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A service that builds the composite object (container plus the reference and lookup data the screen caches) of one container type.
    /// </summary>
    public interface IObjectContainerService<TContainerInterface> : IService
        where TContainerInterface : class, IObjectContainer
    {
        ICompositeObject<TContainerInterface> GetCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions);

        ICompositeObject<TContainerInterface> GetCompositeObject(bool populateClientCache);

        ICompositeObject<TContainerInterface> GetCompositeObject();
    }
}
