// Stand-in for the presentation layer's domain entities (VALNEVIK.Huxley.PresentationDomain.PresentationEntities): the summaries it builds as classes.
using System;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.PresentationDomain.PresentationEntities
{
    /// <summary>A customer a statement is emailed to, with the email's subject and body.</summary>
    public class PrintStatementsEmailSummary : IPrintStatementsEmailSummary
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
    }

    /// <summary>A receipt emailed to its payer, with the email's subject and body.</summary>
    public class PrintReceiptsEmailSummary : IPrintReceiptsEmailSummary
    {
        public int Id { get; set; }
        public int? CardId { get; set; }
        public PrintingReceiptType ReceiptType { get; set; }
        public string ReceiptNumber { get; set; }
        public DateTime ReceiptDate { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
    }

    /// <summary>A sale emailed to its customer, with the email's subject and body.</summary>
    public class PrintInvoicesEmailSummary : IPrintInvoicesEmailSummary
    {
        public int Id { get; set; }
        public PrintSource Type { get; set; }
        public DateTime DateOccurred { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
    }

    /// <summary>Which sales to list, as the presentation layer keeps it.</summary>
    public class InvoiceSummaryFilterDTO : IInvoiceSummaryFilter
    {
        public bool IsSaleTypeBlank { get; set; }
        public int? PropertyValue { get; set; }
        public SaleType SaleType { get; set; }
    }
}
