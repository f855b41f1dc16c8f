/*
 * Email invoice request: the company name, loose email properties keyed by string, and a list of
 * per-invoice details.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmailInvoiceContainer
    {
        string CompanyName { get; set; }
        IDictionary<string, object> EmailProperties { get; set; }
        IList<IEmailDetails> EmailInvoiceDetails { get; set; }
    }
}
