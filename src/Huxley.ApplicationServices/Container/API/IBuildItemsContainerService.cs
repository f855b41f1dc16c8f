/*
 * Adds three ways to get a build-items composite, from a list of auto-build summaries, by id, or
 * as a reversal by id, plus an item info lookup.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBuildItemsContainerService : IObjectContainerBusinessService<IBuildItemsContainer>
    {
        ICompositeObject<IBuildItemsContainer> GetAutoBuildItemCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions, IList<IAutoBuildItemSummary> list);

        ICompositeObject<IBuildItemsContainer> GetBuildItemCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);

        ICompositeObject<IBuildItemsContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);

        /// <summary>
        /// Returns a single line container for the given item id, without object set versions or a
        /// composite wrapper.
        /// </summary>
        IBuildItemLineContainer GetItemRequiredInfo(int itemId);
    }
}
