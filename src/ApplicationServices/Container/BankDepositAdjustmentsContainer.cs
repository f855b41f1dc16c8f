using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// A container to hold data for the BankDepositAdjustmentsContainerService instance
	/// </summary>
	[Serializable]
	public class BankDepositAdjustmentsContainer : IBankDepositAdjustmentsContainer
	{
		/// <summary>
		/// Gets or sets the bank deposit adjustment
		/// </summary>
		/// <value>The bank deposit adjustment.</value>
		public IBankDepositAdjustments BankDepositAdjustment { get; set; }
	}
}
