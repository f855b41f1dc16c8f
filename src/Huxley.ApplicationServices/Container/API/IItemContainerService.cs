/*
 * Adds a new-container composite object built for a product code; cacheVersion holds the object
 * set versions, as in the other calls.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IItemContainerService : IObjectContainerBusinessService<IItemContainer>
    {
        ICompositeObject<IItemContainer> GetCompositeObjectNewContainerByProductCode(IEnumerable<IObjectSetVersion> cacheVersion, ProductCode productCode);
    }
}
