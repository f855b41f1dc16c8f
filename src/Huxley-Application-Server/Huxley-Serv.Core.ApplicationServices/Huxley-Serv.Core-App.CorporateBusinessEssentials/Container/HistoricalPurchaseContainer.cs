/*
 * Serializable state for editing one historical purchase event: the event itself, the next event
 * id, whether it can be changed financially, its validation rules and a default tax code.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container 
{
    [Serializable]
    public class HistoricalPurchaseContainer : IHistoricalPurchaseContainer
    {
        public IPurchaseEvent HistoricalPurchase { get; set; }

        public string NextEventId { get; internal set; }

        public bool IsFinanciallyEditable { get; internal set; }

        public IEnumerable<IBusinessRuleDescriptor> PurchaseEventRules { get; set; }

		public ITaxCode DefaultSupplierTaxStatusTaxCode { get; set; }
    }
}
