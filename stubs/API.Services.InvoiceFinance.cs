// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.InvoiceFinance): the invoice finance service contract.
using VALNEVIK.Huxley.API.Entities.InvoiceFinance;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.InvoiceFinance
{
    public interface IInvoiceFinanceService : IService
    {
        IInvoiceFinanceState GetInvoiceFinancialState(string userToken, string userId);
    }
}
