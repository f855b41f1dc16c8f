/*
 * Builds apply-to-purchase containers from object set versions, either new for a linked purchase
 * id or as a reversal by id, and processes them. Of the two process overloads, one returns a bool
 * with validation results; the other only hands back the resulting container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IApplyToPurchaseContainerService : IObjectContainerBusinessService<IApplyToPurchaseContainer>
    {
        ICompositeObject<IApplyToPurchaseContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<IApplyToPurchaseContainer> GetNewCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int linkPurchaseId);
        bool ProcessContainerApplyToPurchase(IApplyToPurchaseContainer container, out IEnumerable<IValidationResult> results, out IApplyToPurchaseContainer outContainer);
        void ProcessContainerApplyToPurchase(IApplyToPurchaseContainer container, out IApplyToPurchaseContainer outContainer);
    }
}
