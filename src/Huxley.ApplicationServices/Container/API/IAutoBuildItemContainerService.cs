/*
 * Builds the auto build item container from object set versions, either from the versions alone or
 * with a list of item ids as well.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAutoBuildItemContainerService : IObjectContainerBusinessService<IAutoBuildItemContainer>
    {
        ICompositeObject<IAutoBuildItemContainer> GetAutoBuildItemCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions);

        ICompositeObject<IAutoBuildItemContainer> GetAutoBuildItemCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions, IList<int> itemIdList);
    }
}
