/*
 * Extends the generic business service for find-transaction containers with one query that takes
 * object set versions and a find-transaction filter and returns the container inside a composite
 * object.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsFindTransactionContainerService : IObjectContainerBusinessService<IBankFeedsFindTransactionContainer>
    {
        ICompositeObject<IBankFeedsFindTransactionContainer> GetUnreconciledJournalTransactions(IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsFindTransactionFilter findTransactionFilter);
    }
}
