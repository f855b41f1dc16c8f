/*
 * Contract for a receive payment entered from the bank register: two Process overloads (one also
 * giving validation results), GetNewItem for a blank helper and PreviewJournal for its journal
 * transactions.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IReceivePaymentHelperService : IService, IValidator
    {
        bool Process(IReceivePaymentHelperObject helper, out IEnumerable<IValidationResult> validationResults);
        bool Process(IReceivePaymentHelperObject helper);
        IReceivePaymentHelperObject GetNewItem();
        IEnumerable<IJournalTransaction> PreviewJournal(IReceivePaymentHelperObject helper);
    }
}
