/*
 * Finds the debits and credits for the transaction journal. The filters are account, date range,
 * source journal type, event id range, amount range, memo and a period 13 option; the account,
 * dates, journal type and amounts are nullable. GetAttachmentCount returns an attachment count for
 * each transaction uid under one relationship key.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransactionJournalContainerService : IObjectContainerBusinessService<ITransactionJournalContainer>
    {
        ICompositeObject<ITransactionJournalContainer> GetTransactionsByAccount(IEnumerable<IObjectSetVersion> objectSetVersions, int? accountId,
            DateTime? dateFrom, DateTime? dateTo, SourceJournalType? sourceJournalType,
            string eventIdFrom, string eventIdTo, decimal? amountFrom, decimal? amountTo, string memo, Period13Options period13Options);
        IDictionary<string, int> GetAttachmentCount(string relationshipKey, IEnumerable<string> transactionUids);
    }
}
