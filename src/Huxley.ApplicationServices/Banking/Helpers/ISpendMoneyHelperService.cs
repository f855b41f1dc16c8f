/*
 * Contract for spend money entered from the bank register. It has two Process overloads (one also
 * giving validation results), GetNewItem for a blank helper, and PreviewJournal for the helper's
 * journal transactions. The two Convert methods map between the helper and a cash payment event.
 * The two print-advice queries take the same filters (card, cheque id range, three custom list
 * values, date range, identifiers, unprinted only) and differ only in the summary type they
 * return.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface ISpendMoneyHelperService : IService, IValidator
    {
        bool Process(ISpendMoneyHelperObject spendMoney, out IEnumerable<IValidationResult> validationResults);
        bool Process(ISpendMoneyHelperObject spendMoney);
        ISpendMoneyHelperObject GetNewItem();
        IEnumerable<IJournalTransaction> PreviewJournal(ISpendMoneyHelperObject spendMoney);
        ICashPaymentEvent ConvertHelperToEvent(ISpendMoneyHelperObject helper);
        ISpendMoneyHelperObject ConvertEventToHelper(ICashPaymentEvent evt);
        IEnumerable<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);
        IEnumerable<IPrintAdvicesSummary> GetPrintAdviceSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);
    }
}
