using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// A container for the BankRegisterContainerService
	/// </summary>
	[Serializable]
	public class BankRegisterContainer : IBankRegisterContainer
	{
		/// <summary>
		/// A new instance of a ISpendMoneyHelperObject used for saving the object
		/// </summary>
		public ISpendMoneyHelperObject NewSpendMoneyHelperObject { get; set; }

		/// <summary>
		/// A new instance of a IReceiveMoneyHelperObject used for saving the object
		/// </summary>
		public IReceiveMoneyHelperObject NewReceiveMoneyHelperObject { get; set; }

		/// <summary>
		/// A new instance of a ISaleHelperObject used for saving the object
		/// </summary>
		public ISaleHelperObject NewSaleHelperObject { get; set; }

		/// <summary>
		/// A new instance of a IPurchaseHelperObject used for saving the object
		/// </summary>
		public IPurchaseHelperObject NewPurchaseHelperObject { get; set; }

		/// <summary>
		/// A list of rules to be applied after an ISpendMoneyHelperObject has applied some validation
		/// </summary>
		public IEnumerable<IBusinessRuleDescriptor> SpendMoneyHelperRules { get; set; }

		/// <summary>
		/// A list of rules to be applied after an IReceiveMoneyHelperObject has applied some validation
		/// </summary>
		public IEnumerable<IBusinessRuleDescriptor> ReceiveMoneyHelperRules { get; set; }

		/// <summary>
		/// A list of rules to be applied after an ISaleHelperObject has applied some validation
		/// </summary>
		public IEnumerable<IBusinessRuleDescriptor> SaleHelperRules { get; set; }

		/// <summary>
		/// A list of rules to be applied after an IPurchaseHelperObject has applied some validation
		/// </summary>
		public IEnumerable<IBusinessRuleDescriptor> PurchaseHelperRules { get; set; }

		/// <summary>
		/// An instance of an ISimpleTransferHelperObject with an initialized instance of an ISimpleTransferEvent
		/// </summary>
		public ISimpleTransferHelperObject HelperObjectToSave { get; set; }

		/// <summary>
		/// A collection of active accounts
		/// </summary>
		public IList<IAccount> CheckingAccountList { get; internal set; }
		
		/// <summary>
		/// The id of the account you are currently transacting on
		/// </summary>
		public int EventAccountId { get; set; }

		/// <summary>
		/// The name of the credit card
		/// </summary>
		public string CardName { get; set; }

		/// <summary>
		/// The event id of the last period performed on the account
		/// </summary>
		public string LastEventIdRead { get; set; }

		/// <summary>
		/// The sales description of the fee
		/// </summary>
		public string SalesLineDescription { get; set; }

		/// <summary>
		/// The Statement text of the account
		/// </summary>
		public string StatementText { get; set; }

		/// <summary>
		/// Account information of the account the whole operation is performed on.
		/// </summary>
		public IBankRegisterAccountContainer AccountContainer { get; set; }

	}
}
