/*
 * Send outcome: a result code, a context string and a list of missing-field codes. The list has a
 * getter only, so callers fill it but cannot replace it.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ISendEInvoiceResult
    {
        SendEInvoiceResultCodes ResultCode { get; set; }

        string Context { get; set; }

        List<EInvoiceValidationErrorCodes> ValidationErrorCodes { get; }
    }
}
