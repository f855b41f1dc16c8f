/*
 * Carries one refund and its cash receipts and payments to CustomerRefundContainerService, which
 * requires PayRefund, inserts all three, and writes the inserted records back into these
 * properties.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using System.Collections.Generic;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Entities.Events;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;

	/// <summary>
	/// This is the implementation of the service contract interface.
	/// </summary>
	[Serializable]
	public class CustomerRefundContainer : ICustomerRefundContainer
	{
		public IPayRefundEvent PayRefund { get; set; }
		public IEnumerable<ICashReceiptEvent> CashReceipts { get; set; }
		public IEnumerable<ICashPaymentEvent> CashPayments { get; set; }
	}
}
