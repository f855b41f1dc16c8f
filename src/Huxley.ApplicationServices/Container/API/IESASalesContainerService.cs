/*
 * Both methods build the same IESASalesContainer type from object set versions, one for purchases
 * and one for sales.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IESASalesContainerService : IObjectContainerBusinessService<IESASalesContainer>
    {
        ICompositeObject<IESASalesContainer> GetEsaPurchaseContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions);

        ICompositeObject<IESASalesContainer> GetEsaSalesContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions);
    }
}
