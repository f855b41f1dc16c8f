/*
 * Adds the validation results found while saving to the receive-payment save result, so both come
 * back together.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReceivePaymentContainerResultWithValidation : IReceivePaymentContainerResult
    {
        IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
