/*
 * Declares the bank deposit service: a reversal loader, and a get and save pair for the list of
 * selected item ids that takes no container or id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrepareBankDepositContainerService : IObjectContainerBusinessService<IPrepareBankDepositContainer>
    {
        ICompositeObject<IPrepareBankDepositContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        IList<int> GetSelectedItemIds();
        void SavedSelectedItemIds(IList<int> list);
    }
}
