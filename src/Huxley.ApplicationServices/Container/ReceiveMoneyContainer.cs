/*
 * Carries a receive money transaction with its card payment details, the account balance,
 * reconciliation and template flags, and the payment methods on offer. Unlike the purchase and
 * sale containers, it has no base class, and its reset parameters are typed rather than held as
 * object.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ReceiveMoneyContainer : IReceiveMoneyContainer
    {
        /// <summary>
        /// This list is never replaced, so PaymentMethods is never null and hands out this same
        /// list for callers to edit.
        /// </summary>
        private readonly List<IPaymentMethod> _paymentMethods = new List<IPaymentMethod>();

        public ICashReceiptEvent CashReceiptEvent { get; set; }
        public ICardPaymentDetails PaymentDetails { get; set; }
        public IList<IPaymentMethod> PaymentMethods { get { return _paymentMethods; } }
        public IAccountBalance AccountBalance { get; set; }
        public string NextEventId { get; set; }
        public bool IsFinanciallyEditable { get; set; }
        public bool IsJournalTransactionWithReconciledLine { get; set; }
        public bool IsApprovedMatchTransaction { get; set; }
        public bool IsReadyForReconciliation { get; set; }
        public bool IsInEditTemplateMode { get; set; }
        public int ActionId { get; set; }
        public ICreateFromTemplateAction CreateFromTemplateAction { get; set; }
        public bool UpdateTemplateOnSave { get; set; }
        public bool UpdatePaymentDetails { get; set; }
        public CardType CashReceiptCardType { get; set; }
        public IReceiveMoneyResetParameters ResetParameters { get; set; }

        /// <summary>The payment methods the receipt may be taken by, in place of those held.</summary>
        public void ResetPaymentMethods(IEnumerable<IPaymentMethod> paymentMethods)
        {
            // Clearing first makes the call a replacement, so passing null leaves the list empty.
            // Passing PaymentMethods itself also empties it, because the source is cleared before
            // AddRange reads it.
            _paymentMethods.Clear();
            if (paymentMethods != null)
            {
                _paymentMethods.AddRange(paymentMethods);
            }
        }
    }
}
