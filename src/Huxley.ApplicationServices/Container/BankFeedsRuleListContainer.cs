namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using System.Collections.Generic;
	using VALNEVIK.Huxley.API.BankFeeds;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;


	/// <summary>
	/// This is the implementation of the service contract interface.
	/// </summary>
	[Serializable]
	public class BankFeedsRuleListContainer : IBankFeedsRuleListContainer
	{
		/// <summary>
		/// The list service fills this with every rule, together with its accounts.
		/// </summary>
		public IEnumerable<IBankFeedRule> BankFeedRules { get; set; }
	}
}
