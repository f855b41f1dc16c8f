/*
 * Declares the container for receiving money. It holds the cash receipt event, card payment
 * details, the account balance, the next event id, reconciliation and editability flags, template
 * state, and typed reset parameters.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The receive money screen: the receipt, the payment methods and details it may take, and what the screen may do with it.</summary>
    public interface IReceiveMoneyContainer : IObjectContainer
    {
        ICashReceiptEvent CashReceiptEvent { get; set; }
        ICardPaymentDetails PaymentDetails { get; set; }
        /// <summary>
        /// It has only a getter, so the list cannot be replaced through this interface.
        /// </summary>
        IList<IPaymentMethod> PaymentMethods { get; }
        IAccountBalance AccountBalance { get; set; }
        string NextEventId { get; set; }
        bool IsFinanciallyEditable { get; set; }
        bool IsJournalTransactionWithReconciledLine { get; set; }
        bool IsApprovedMatchTransaction { get; set; }
        bool IsReadyForReconciliation { get; set; }
        bool IsInEditTemplateMode { get; set; }
        int ActionId { get; set; }
        ICreateFromTemplateAction CreateFromTemplateAction { get; set; }
        bool UpdateTemplateOnSave { get; set; }
        bool UpdatePaymentDetails { get; set; }
        CardType CashReceiptCardType { get; set; }
        /// <summary>
        /// Typed as IReceiveMoneyResetParameters, unlike the untyped object ResetParameters on
        /// IPurchaseContainer.
        /// </summary>
        IReceiveMoneyResetParameters ResetParameters { get; set; }
    }
}
