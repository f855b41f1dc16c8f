/*
 * Loads transfer money containers, either for reversing the event with a given id or from an
 * action id. ProcessContainerTransferMoney processes a container and returns a bool along with a
 * result that carries validation.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransferMoneyEventContainerService : IObjectContainerBusinessService<ITransferMoneyEventContainer>
    {
        ICompositeObject<ITransferMoneyEventContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<ITransferMoneyEventContainer> GetCompositeObjectFromByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId);
        bool ProcessContainerTransferMoney(ITransferMoneyEventContainer container, out ITransferMoneyEventContainerResultWithValidation result);
    }
}
