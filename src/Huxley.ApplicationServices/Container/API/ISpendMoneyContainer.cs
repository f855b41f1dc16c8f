using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The spend money screen: the payment, the account it is paid from and what the screen may do with it.</summary>
    public interface ISpendMoneyContainer : IObjectContainer
    {
        ICashPaymentEvent CashPaymentEvent { get; set; }
        int? AccountId { get; set; }
        IAccountBalance AccountBalance { get; set; }
        string NextEventId { get; set; }
        string LastReverseId { get; set; }
        ICashPaymentEventLine NewEventLine { get; set; }
        bool IsFinanciallyEditable { get; set; }
        bool IsJournalTransactionWithReconciledLine { get; set; }
        bool IsApprovedMatchTransaction { get; set; }
        bool IsReadyForReconciliation { get; set; }
        bool IsInEditTemplateMode { get; set; }
        int ActionId { get; set; }
        string CustomNumber { get; set; }
        bool UseCustomNumber { get; set; }
        bool UpdateTemplateOnSave { get; set; }
    }
}
