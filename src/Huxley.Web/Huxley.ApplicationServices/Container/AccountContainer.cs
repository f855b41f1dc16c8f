using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Designed to wrap the objects required for the account detail view.
	/// </summary>
	[Serializable]
	public class AccountContainer : API.IAccountContainer
	{
		/// <summary>
		/// Gets or sets the account to edit
		/// </summary>
		public IAccount Account { get; set; }

		/// <summary>
		/// Gets or sets the list of accounts.
		/// </summary>
		public List<IAccount> AccountList { get; set; }

		/// <summary>
		/// Gets or sets the account balance.
		/// </summary>
		public IAccountBalance AccountBalance { get; set; }

		/// <summary>
		/// Gets or sets the account registers
		/// </summary>
		public IList<IAccountRegister> AccountRegisters { get; set; }

		/// <summary>
		/// Gets or sets the The pre-convert unlisted value.
		/// </summary>
		public decimal? PreConvertUnlistedValue { get; set; }

		/// <summary>
		/// Gets or sets the The post-convert unlisted value
		/// </summary>
		public decimal? PostConvertUnlistedValue { get; set; }

		/// <summary>
		/// Gets or sets the profit split status.
		/// </summary>
		public API.ProfitSplitStatus ProfitSplitStatus { get; set; }

		/// <summary>
		/// Gets or sets whether the container should ignore the header account delete register
		/// values rule on service save.
		/// </summary>
		public bool IgnoreHeaderAccountDeleteRegisterValuesRule { get; set; }
	}
}
