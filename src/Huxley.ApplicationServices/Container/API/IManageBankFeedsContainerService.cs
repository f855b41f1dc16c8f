/*
 * Adds ProcessContainer overloads that also return the updated bank feed accounts, a merge of two
 * accounts by id, and a delete that returns validation results.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IManageBankFeedsContainerService : IObjectContainerBusinessService<IManageBankFeedsContainer>
    {
        /// <summary>
        /// Like the inherited bool overload, with the updated accounts in a second out parameter.
        /// </summary>
        bool ProcessContainer(IManageBankFeedsContainer container, out IEnumerable<IValidationResult> results, out IEnumerable<IBankFeedAccount> updatedAccounts);
        void ProcessContainer(IManageBankFeedsContainer container, out IEnumerable<IBankFeedAccount> updatedAccounts);
        void MergeBankFeedAccounts(int bankFeedAccountId1, int bankFeedAccountId2);
        IEnumerable<IValidationResult> DeleteBankFeedAccount(IBankFeedAccount bankFeedAccount);
    }
}
