using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>A sale to send as an e-invoice, and the access point's send path.</summary>
    public interface IEInvoiceContainer : IEInvoiceBaseContainer
    {
        int SaleEventId { get; set; }

        string APPEinvoiceSendApiUrlPath { get; set; }

        string APPDevKey { get; set; }

        bool BypassValidation { get; set; }

        IEnumerable<IEInvoiceAttachment> Attachments { get; set; }
    }
}
