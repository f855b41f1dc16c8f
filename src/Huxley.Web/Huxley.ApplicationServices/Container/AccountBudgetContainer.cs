/*
 * Holds the two lists a budget view needs, account summaries and account budgets, each read
 * through an enumerable over a private list and replaced as a whole by its reset method.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class AccountBudgetContainer : API.IAccountBudgetContainer
    {
        public IEnumerable<IAccountsSummary> Accounts => _accounts;
        private readonly List<IAccountsSummary> _accounts = new List<IAccountsSummary>();

        public void ResetAccounts(IEnumerable<IAccountsSummary> accounts)
        {
            // Clearing first makes this a replacement, not an append; a null argument makes
            // AddRange throw after the clear, which leaves the list empty.
            _accounts.Clear();
            _accounts.AddRange(accounts);
        }

        public IEnumerable<IAccountBudget> AccountBudgets => _accountBudgets;
        private readonly List<IAccountBudget> _accountBudgets = new List<IAccountBudget>();

        public void ResetAccountBudgets(IEnumerable<IAccountBudget> accountBudgets)
        {
            _accountBudgets.Clear();
            _accountBudgets.AddRange(accountBudgets);
        }
    }
}
