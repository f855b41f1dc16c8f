using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>The receipts (cash receipts and customer payments) to print or email, and which of the two is being done.</summary>
    public interface IPrintReceiptContainer : IObjectContainer
    {
        List<IPrintReceiptsSummary> PrintSummaryList { get; set; }
        List<IPrintReceiptsEmailSummary> EmailSummaryList { get; set; }
        DocumentAction CurrentDocumentAction { get; set; }
    }
}
