/*
 * Contract for receive money entered from the bank register: two Process overloads (one also
 * giving validation results), GetNewItem and PreviewJournal, and conversion both ways between the
 * helper and a cash receipt event.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IReceiveMoneyHelperService : IService, IValidator
    {
        bool Process(IReceiveMoneyHelperObject receivedMoney, out IEnumerable<IValidationResult> validationResults);
        bool Process(IReceiveMoneyHelperObject receivedMoney);
        IReceiveMoneyHelperObject GetNewItem();
        IEnumerable<IJournalTransaction> PreviewJournal(IReceiveMoneyHelperObject helper);
        ICashReceiptEvent ConvertHelperToEvent(IReceiveMoneyHelperObject helper);
        IReceiveMoneyHelperObject ConvertEventToHelper(ICashReceiptEvent evt);
    }
}
