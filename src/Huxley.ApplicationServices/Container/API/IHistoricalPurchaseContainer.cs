/*
 * Holds the historical purchase event, the rules it is validated against, and a tax code for the
 * supplier's default tax status.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A purchase recorded before the company file's start (a historical purchase).</summary>
    public interface IHistoricalPurchaseContainer : IObjectContainer
    {
        IPurchaseEvent HistoricalPurchase { get; set; }
        /// <summary>
        /// Get-only, like IsFinanciallyEditable, so neither can be set through this interface.
        /// </summary>
        string NextEventId { get; }
        bool IsFinanciallyEditable { get; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseEventRules { get; set; }
        ITaxCode DefaultSupplierTaxStatusTaxCode { get; set; }
    }
}
