/*
 * Outcome of emailing invoices: a sent flag plus any validation results returned with it.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmailInvoiceContainerResult
    {
        bool WasSent { get; set; }
        IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
