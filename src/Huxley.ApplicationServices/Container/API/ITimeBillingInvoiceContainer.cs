/*
 * Container for the time billing invoice screen. It holds read-only lists of work-in-progress and
 * completed activity slips, and the adjusted slips to save and to invoice. CheckJob and
 * WorkinDollar are settable flags.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITimeBillingInvoiceContainer : IObjectContainer
    {
        IEnumerable<IActivitySlipSummary> WorkInProgressActivitySlips { get; }
        IEnumerable<IActivitySlipSummary> CompletedActivitySlips { get; }
        IEnumerable<ITimeBillingInvoiceActivitySlipsContainer> ActivitySlipsToSave { get; set; }
        IEnumerable<ITimeBillingInvoiceActivitySlipsContainer> ActivitySlipsToInvoice { get; set; }
        bool CheckJob { get; set; }
        bool WorkinDollar { get; set; }
    }
}
