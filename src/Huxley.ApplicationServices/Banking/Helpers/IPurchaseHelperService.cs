/*
 * Contract for a bill paid at once from the bank register: two Process overloads (one also giving
 * validation results), GetNewItem for a blank helper and PreviewJournal for its journal
 * transactions.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IPurchaseHelperService : IService, IValidator
    {
        bool Process(IPurchaseHelperObject helperObject, out IEnumerable<IValidationResult> validationResults);
        bool Process(IPurchaseHelperObject helperObject);
        IPurchaseHelperObject GetNewItem();
        IEnumerable<IJournalTransaction> PreviewJournal(IPurchaseHelperObject purchaseHelperObject);
    }
}
