/*
 * Contract for a cash sale from the bank register; SaleHelperService implements it, throwing on
 * errors and returning false on warnings from the validating Process.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface ISaleHelperService : IService, IValidator
    {
        bool Process(ISaleHelperObject helperObject, out IEnumerable<IValidationResult> validationResults);
        bool Process(ISaleHelperObject helperObject);
        ISaleHelperObject GetNewItem();
    }
}
