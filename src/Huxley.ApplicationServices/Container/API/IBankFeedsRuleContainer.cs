/*
 * Gathers a bank feed rule and a bank feed job together with sequences of locations, currencies,
 * accounts of several kinds and jobs, all settable.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsRuleContainer : IObjectContainer
    {
        IEnumerable<IBankFeedLocation> Locations { get; set; }
        IBankFeedRule BankFeedRule { get; set; }
        IBankFeedJob BankFeedJob { get; set; }
        IEnumerable<CurrencyPresentationEntity> Currencies { get; set; }
        /// <summary>
        /// These account types are written with full namespaces because the file imports
        /// VALNEVIK.Huxley.API.Entities but not its Account sub-namespaces.
        /// </summary>
        IEnumerable<VALNEVIK.Huxley.API.Entities.Account.Bank.IBank> BankAccounts { get; set; }
        IEnumerable<VALNEVIK.Huxley.API.Entities.Account.IAccount> LiabilityAccounts { get; set; }
        IEnumerable<VALNEVIK.Huxley.API.Entities.Account.IAccount> OutOfScopeAccounts { get; set; }
        IEnumerable<VALNEVIK.Huxley.API.Entities.Account.Expense.IExpense> ExpenseAccounts { get; set; }
        IEnumerable<IJob> Jobs { get; set; }
    }
}
