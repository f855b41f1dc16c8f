/*
 * Serializable container of a customer's sale register summaries, grouped as orders, open
 * invoices, returns and all invoices, plus two balance figures.
 */
using System;
using System.Collections.Generic;

using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [Serializable]
  public class BalancesCustomerContainer : IBalancesCustomerContainer
  {
    public IEnumerable<ISaleRegisterSummary> Orders { get; set; }
    public IEnumerable<ISaleRegisterSummary> OpenInvoices { get; set; }
    public IEnumerable<ISaleRegisterSummary> Returns { get; set; }
    public IEnumerable<ISaleRegisterSummary> AllInvoices { get; set; }

    /// <summary>
    /// Plain decimal totals that are zero until assigned; nothing here derives them from the lists
    /// above.
    /// </summary>
    public decimal CustomerTotalBalance { get; set; }
    public decimal LinkedAccountBalance { get; set; }
  }
}
