/*
 * Serializable container for receipt printing state: lists of print summaries and email summaries,
 * plus the receipt type being printed and the current document action.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PrintReceiptContainer : IPrintReceiptContainer
    {
        public List<IPrintReceiptsSummary> PrintSummaryList { get; set; }
        public List<IPrintReceiptsEmailSummary> EmailSummaryList { get; set; }
        public PrintingReceiptType ReceiptType { get; set; }
        public DocumentAction CurrentDocumentAction { get; set; }
    }
}
