/*
 * Holds sale register summaries for orders, open invoices, returns and all invoices, with the
 * customers' total balance and the linked account's balance.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesCustomerContainer : IObjectContainer
    {
        IEnumerable<ISaleRegisterSummary> Orders { get; set; }
        IEnumerable<ISaleRegisterSummary> OpenInvoices { get; set; }
        IEnumerable<ISaleRegisterSummary> Returns { get; set; }
        IEnumerable<ISaleRegisterSummary> AllInvoices { get; set; }
        decimal CustomerTotalBalance { get; set; }
        decimal LinkedAccountBalance { get; set; }
    }
}
