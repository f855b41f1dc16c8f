// Stand-in for the product's API model (VALNEVIK.Huxley.API.Compliance): the reportable (taxable payments) transactions.
namespace VALNEVIK.Huxley.API.Compliance
{
    public enum ReportableTransactionType
    {
        Invoice,
        CreditInvoice,
        PurchaseOrder
    }

    /// <summary>A transaction whose reportable status the user changed.</summary>
    public interface IReportablePaymentDTO
    {
        ReportableTransactionType TransactionType { get; set; }
    }

    public interface IReviewReportableTransactionsFilter
    {
    }
}
