/*
 * Declares the receive money service. It builds new containers from a last used account or from
 * reset parameters, and updates card payment details. It also saves containers, handing back the
 * updated id and event id, and loads containers by reversal id or action id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReceiveMoneyContainerService : IObjectContainerBusinessService<IReceiveMoneyContainer>
    {
        /// <summary>
        /// The last used account id is nullable.
        /// </summary>
        ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int? lastUsedAccountId);
        ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReceiveMoneyResetParameters resetParameters);
        void UpdateCustomerPaymentDetails(int cardID, ICardPaymentDetails paymentDetails);
        /// <summary>
        /// Takes the same card id and details as UpdateCustomerPaymentDetails, but is named for
        /// supplier refunds.
        /// </summary>
        void UpdateSupplierRefundDetails(int cardID, ICardPaymentDetails paymentDetails);
        void ProcessContainer(IReceiveMoneyContainer container, out int? updatedId, out string eventId);
        /// <summary>
        /// The bool overloads add validation results through an out parameter; the updated id is
        /// nullable in every save.
        /// </summary>
        bool ProcessContainer(IReceiveMoneyContainer container, out IEnumerable<IValidationResult> results, out int? updatedId, out string eventId);
        /// <summary>
        /// Also returns a composite object, so it takes the object set versions as well.
        /// </summary>
        ICompositeObject<IReceiveMoneyContainer> ProcessContainerWithReset(IReceiveMoneyContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out int? updatedId, out string eventId);
        ICompositeObject<IReceiveMoneyContainer> ProcessContainerWithReset(IReceiveMoneyContainer container, IEnumerable<IObjectSetVersion> objectSetVersions, out IEnumerable<IValidationResult> results, out int? updatedId, out string eventId);
        ICompositeObject<IReceiveMoneyContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<IReceiveMoneyContainer> GetCompositeObjectFromByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId);
    }
}
