/*
 * One e-invoice attachment: its document name, MIME type and content, carried as Base64 text.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEInvoiceAttachment
    {
        string DocumentName { get; set; }

        string MimeType { get; set; }

        string Base64EncodedDocument { get; set; }
    }
}
