using System;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>A response (status and reason) to an e-invoice, and the access point's respond path.</summary>
    public interface IEInvoiceRespondContainer : IEInvoiceBaseContainer
    {
        string BusinessNumber { get; set; }

        string InvoiceNumber { get; set; }

        DateTime? Timestamp { get; set; }

        string StatusCode { get; set; }

        string ResponseCode { get; set; }

        string ResponseReason { get; set; }

        string APPEinvoiceRespondApiUrlPath { get; set; }
    }
}
