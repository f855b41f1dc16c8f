/*
 * Contract for paying a bill from the bank register: two Process overloads (one also giving
 * validation results), GetNewItem for a blank helper and PreviewJournal for its journal
 * transactions.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IPayBillHelperService : IService, IValidator
    {
        bool Process(IPayBillHelperObject paybill, out IEnumerable<IValidationResult> validationResults);
        bool Process(IPayBillHelperObject paybill);
        IPayBillHelperObject GetNewItem();
        IEnumerable<IJournalTransaction> PreviewJournal(IPayBillHelperObject paybill);
    }
}
