/*
 * Serializable data holder that pairs one activity slip summary with the units and dollar amount
 * to bill for it, plus the adjustment count and amount calculated for it.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class TimeBillingInvoiceActivitySlipsContainer : ITimeBillingInvoiceActivitySlipsContainer
    {
        public IActivitySlipSummary ActivitySlip { get; set; }
        public decimal TemporaryUnit { get; set; }
        public decimal BillInDollar { get; set; }
        public decimal CalculatedAdjustmentCount { get; set; }
        public decimal CalculatedAdjustmentAmount { get; set; }
    }
}
