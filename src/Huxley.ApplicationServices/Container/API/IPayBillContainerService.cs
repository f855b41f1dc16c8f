/*
 * Declares the bill payment service on top of the generic business service for IPayBillContainer.
 * It loads new, existing and reversal containers, gathers purchase events and payment lines for a
 * card, and processes a container into an output container.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayBillContainerService : IObjectContainerBusinessService<IPayBillContainer>
    {
        /// <summary>
        /// Returns four values at once through out parameters: the event summaries for the card and
        /// account, the outstanding amount, the total amount due, and the id of the last event
        /// read.
        /// </summary>
        void InitBaseBusinessEventSummary(bool includeClosedLines, int cardId, bool isReversal, int accountId, out IEnumerable<IBaseBusinessEventSummary> baseBusinessEventSummary, out decimal outstandingAmount, out decimal totalAmountDue, out string lastEventIdRead);
        void InjectPayBillLine(bool includeClosedLines, int cardId, out IEnumerable<IPurchaseDiscountSummary> results, out IEnumerable<IPayBillToPurchaseEventLine> iPayBillToPurchaseEventLine, out IEnumerable<IPayBillToPurchaseOrderLine> iPayBillToPurchaseOrderLine);
        ICompositeObject<IPayBillContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<IPayBillContainer> GetPayBillContainerObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, int? accountId);
        ICompositeObject<IPayBillContainer> GetNewPayBillContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int? accountId);
        /// <summary>
        /// There are two overloads: this one also returns a bool and the validation results, while
        /// the next gives back only the resulting container.
        /// </summary>
        bool ProcessContainerPayBill(IPayBillContainer container, out IEnumerable<IValidationResult> results, out IPayBillContainer outContainer);
        void ProcessContainerPayBill(IPayBillContainer container, out IPayBillContainer outContainer);
        bool AutoApplyToPurchaseDebit(int cardId, DateTime dateOccurred);
    }
}
