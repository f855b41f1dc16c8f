using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// A container object that is used to hold account information.
	/// </summary>
	[Serializable]
	public class BankRegisterAccountContainer : IBankRegisterAccountContainer
	{
		/// <summary>
		/// The AccountBalance for the EventAccountId.
		/// </summary>
		public IAccountBalance AccountBalance { get; set; }

		/// <summary>
		/// Last read Cash Payment Event Id.
		/// </summary>
		public string LastEventIdCashPayment { get; set; }

		/// <summary>
		/// Last read Cash Receipt Event Id.
		/// </summary>
		public string LastEventIdCashReceipt { get; set; }

	}
}
