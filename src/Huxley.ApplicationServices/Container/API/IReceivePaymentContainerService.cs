/*
 * Declares the customer payment service. It loads new or reversal containers, saves payments,
 * applies them to sales and builds settled discounts. Saving and applying each come in two forms:
 * one returns a success flag with validation results, and the other returns neither.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReceivePaymentContainerService : IObjectContainerBusinessService<IReceivePaymentContainer>
    {
        /// <summary>
        /// The out result carries validation results beside the saved ids.
        /// </summary>
        bool ProcessContainerRecPayment(IReceivePaymentContainer container, out IReceivePaymentContainerResultWithValidation result);

        /// <summary>
        /// Same save with no success flag; this result type has no validation results.
        /// </summary>
        void ProcessContainerRecPayment(IReceivePaymentContainer container, out IReceivePaymentContainerResult result);

        IEnumerable<int> SaveParts(IReceivePaymentContainer container);

        ISettleSaleReturnEvent GetSettledDiscount(ISaleEvent source, IReceivePaymentContainer container, KeyValuePair<int, bool> kvp);

        bool ProcessContainerApplyToSale(IReceivePaymentContainer container, out IEnumerable<IValidationResult> results);

        void ProcessContainerApplyToSale(IReceivePaymentContainer container);

        ICompositeObject<IReceivePaymentContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);

        ICompositeObject<IReceivePaymentContainer> GetNewContainerObjectForCard(IEnumerable<IObjectSetVersion> objectSetVersions, int cardId);
    }
}
