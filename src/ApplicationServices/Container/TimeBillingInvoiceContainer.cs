/*
 * Serializable container exchanged with the time billing invoice service. The service fills the
 * work-in-progress and completed slip lists through their internal setters. The caller supplies
 * the slips to save, the slips to invoice and two flags.
 */
using System;
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Entities.TimeBilling.Lines;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.API.Entities.Lines.QueryResults;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class TimeBillingInvoiceContainer : ITimeBillingInvoiceContainer
    {
        public IEnumerable<IActivitySlipSummary> WorkInProgressActivitySlips { get; internal set; }

        public IEnumerable<IActivitySlipSummary> CompletedActivitySlips { get; internal set; }

        public ISaleEvent NewSaleEvent { get; internal set; }

        public IEnumerable<ISaleEventLine> NewSaleEventLines { get; internal set; }

        public IEnumerable<ITimeBillingInvoiceActivitySlipsContainer> ActivitySlipsToSave { get; set; }

        public IEnumerable<ITimeBillingInvoiceActivitySlipsContainer> ActivitySlipsToInvoice { get; set; }

        /// <summary>
        /// When true, processing sorts the slips to invoice by job id before it builds the
        /// transaction lines.
        /// </summary>
        public bool CheckJob { get; set; }

        public bool WorkinDollar { get; set; }
    }
}
