/*
 * Holds the reportable transaction summaries under review and the list of reportable payments that
 * were changed.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Compliance;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReviewReportableTransactionsContainer : IObjectContainer
    {
        IEnumerable<IReportableTransactionsSummary> ReportableTransactionsList { get; set; }
        IEnumerable<IReportablePaymentDTO> ChangedTransactionList { get; set; }
    }
}
