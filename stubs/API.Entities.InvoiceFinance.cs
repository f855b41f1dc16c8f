// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.InvoiceFinance): what the invoice finance service answers.
namespace VALNEVIK.Huxley.API.Entities.InvoiceFinance
{
    /// <summary>Whether the business may finance its invoices, and where to start.</summary>
    public interface IInvoiceFinanceState
    {
        bool Eligible { get; }
        string Message { get; }
        string RedirectLink { get; }
    }
}
