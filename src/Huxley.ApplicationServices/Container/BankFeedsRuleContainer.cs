namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using System.Collections.Generic;
	using VALNEVIK.Huxley.API.BankFeeds;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;
	using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

	/// <summary>
	/// This is the implementation of the service contract interface.
	/// </summary>
	[Serializable]
	public class BankFeedsRuleContainer : IBankFeedsRuleContainer
	{
		/// <summary>
		/// Locations, BankFeedJob and Currencies carry no defaults, so each stays null until
		/// assigned.
		/// </summary>
		public IEnumerable<IBankFeedLocation> Locations { get; set; }

		/// <summary>
		/// Set by the rule service from the first rule matching the requested id. Null when no rule
		/// matches, and saved back when the container is processed.
		/// </summary>
		public IBankFeedRule BankFeedRule { get; set; }

		public IBankFeedJob BankFeedJob { get; set; }

		public IEnumerable<CurrencyPresentationEntity> Currencies { get; set; }

		/// <summary>
		/// Bank accounts available for selection.
		/// </summary>
		public IEnumerable<VALNEVIK.Huxley.API.Entities.Account.Bank.IBank> BankAccounts { get; set; }

		/// <summary>
		/// Liability accounts available for selection.
		/// </summary>
		public IEnumerable<VALNEVIK.Huxley.API.Entities.Account.IAccount> LiabilityAccounts { get; set; }

		public IEnumerable<VALNEVIK.Huxley.API.Entities.Account.IAccount> OutOfScopeAccounts { get; set; }

		/// <summary>
		/// Expense accounts available for selection.
		/// </summary>
		public IEnumerable<VALNEVIK.Huxley.API.Entities.Account.Expense.IExpense> ExpenseAccounts { get; set; }

		/// <summary>
		/// Jobs available for selection.
		/// </summary>
		public IEnumerable<IJob> Jobs { get; set; }
	}
}
