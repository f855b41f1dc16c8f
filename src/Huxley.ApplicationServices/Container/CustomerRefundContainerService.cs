/*
 * Inserts a customer refund together with its cash receipts and payments in one session.
 * Pre-validation rejects a missing container or refund. Processing validates all three parts and
 * stops on any error, or on any warning unless warnings are ignored. It then inserts the refund
 * first, because the refund's Id and EventId are stamped onto every receipt and payment before
 * those are inserted. The inserted records replace the container's values.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using VALNEVIK.Huxley.API.Configuration;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Core.Validation;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Entities.Events;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;
	using VALNEVIK.Huxley.ApplicationServices.Core;
	using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
	using VALNEVIK.Huxley.DataAccessLayer.Data;
	using VALNEVIK.Huxley.ServiceModel;
	using VALNEVIK.Huxley.Services.API.EntityServices;
	using VALNEVIK.Huxley.Services.API.Validation;

	[RegisterProfiledType(typeof(ICustomerRefundContainerService), ProductCode.VALNEVIK, ComplianceRegion.AU)]
	[EndpointContract(typeof(ICustomerRefundContainerService))]
	public class CustomerRefundContainerService :
		ObjectContainerBusinessServiceBase<CustomerRefundContainer, ICustomerRefundContainer>,
		ICustomerRefundContainerService
	{
		/// <summary>
		/// Matched exactly against each payment memo to pick out merchant fee payments, and also
		/// used as the prefix of their rewritten memo.
		/// </summary>
		private const string MerchantFeesDescription = "Online Payment Merchant Fees";

		public CustomerRefundContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		protected override void PreValidateContainer(ICustomerRefundContainer container)
		{
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}

			if (container.PayRefund == null)
			{
				throw new ArgumentException("You must provide a PayRefund to process", "container");
			}
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICustomerRefundContainer container, bool ignoreWarnings)
		{
			var c = container;
			if (c == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}

			// Preaparing
			var refund = c.PayRefund;
			var payments = c.CashPayments.ToList();
			var receipts = c.CashReceipts.ToList();

			// Validating
			List<IValidationResult> validResults = new List<IValidationResult>();
			validResults.AddRange(ValidateObject(refund, session, context));
			validResults.AddRange(ValidateList(receipts, session, context));
			validResults.AddRange(ValidateList(payments, session, context));
			// Any error returns the combined results of all three validations before anything is
			// inserted.
			if (validResults.Any(x => x.Severity == Severity.Error))
			{
				return validResults;
			}

			// at this moment, we can only tolerate warnings
			if (!ignoreWarnings)
			{
				if (validResults.Any(x => x.Severity == Severity.Warning))
				{
					return validResults;
				}
			}

			// Inserting
			var refundService = CreateService<ISAPIPayRefundEventService>();
			// The inserted refund replaces the one passed in, and its Id and EventId are read from
			// that returned object.
			c.PayRefund = refundService.InsertItem(session, refund, true);
			var refundId = c.PayRefund.Id;
			var eventId = c.PayRefund.EventId;

			if (receipts.Any())
			{
				var receiptService = CreateService<ISAPICashReceiptEventService>();
				var insertedReceipts = new List<ICashReceiptEvent>();
				foreach (var receipt in receipts)
				{
					// Every receipt gets the refund's event id plus S, so 00042 becomes 00042S,
					// and is tied to the refund through LinkedRefundId.
					receipt.EventId = eventId + "S";
					receipt.CustomerPaymentId = null;
					receipt.LinkedRefundId = refundId;
					insertedReceipts.Add(receiptService.InsertItem(session, receipt, false));
				}

				c.CashReceipts = insertedReceipts;
			}

			if (payments.Any())
			{
				var paymentService = CreateService<ISAPICashPaymentEventService>();
				var insertedPayments = new List<ICashPaymentEvent>();
				foreach (var payment in payments)
				{
					// String.Equals here is an exact, case-sensitive match, and a null memo never
					// matches. With refund EventId 00042, a fee payment gets EventId 00042F and
					// memo "Online Payment Merchant Fees on 00042"; any other payment gets 00042S.
					if (MerchantFeesDescription.Equals(payment.Memo))
					{
						payment.EventId = eventId + "F";
						payment.Memo = MerchantFeesDescription + " on " + eventId;
					}
					else
					{
						payment.EventId = eventId + "S";
					}

					payment.CustomerPaymentId = null;
					payment.LinkedRefundId = refundId;
					insertedPayments.Add(paymentService.InsertItem(session, payment, false));
				}

				c.CashPayments = insertedPayments;
			}

			// When warnings were ignored, these results still carry them back to the caller.
			return validResults;
		}
	}
}
