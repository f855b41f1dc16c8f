/*
 * Carries a spend money transaction and a new line for it, the account and its balance, the next
 * event id and last reverse id, reconciliation and template flags, and a custom number. Like
 * ReceiveMoneyContainer, it has no base class.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SpendMoneyContainer : ISpendMoneyContainer
    {
        public ICashPaymentEvent CashPaymentEvent { get; set; }
        /// <summary>
        /// This is nullable, so it reads null, not 0, until set.
        /// </summary>
        public int? AccountId { get; set; }
        public IAccountBalance AccountBalance { get; set; }
        public string NextEventId { get; set; }
        public string LastReverseId { get; set; }
        public ICashPaymentEventLine NewEventLine { get; set; }
        public bool IsFinanciallyEditable { get; set; }
        public bool IsJournalTransactionWithReconciledLine { get; set; }
        public bool IsApprovedMatchTransaction { get; set; }
        public bool IsReadyForReconciliation { get; set; }
        public bool IsInEditTemplateMode { get; set; }
        public int ActionId { get; set; }
        public string CustomNumber { get; set; }
        public bool UseCustomNumber { get; set; }
        public bool UpdateTemplateOnSave { get; set; }
    }
}
