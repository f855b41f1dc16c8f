/*
 * Builds e-invoice payloads. The send payload draws on a sale event, customer, company file,
 * seller bank details, a tax-code lookup keyed by integer, a default currency and a container. The
 * response payload comes from a respond container and a compliance region.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Create send/response payload
	/// </summary>
	public interface IEInvoicePayloadBuilder
	{
		/// <summary>
		/// Tax codes are looked up by integer key.
		/// </summary>
		EInvoicePayload BuildSendPayload(ISaleEvent saleEvent, ICustomer customer, ICompanyFile companyFile, BankAccountDetails sellerBankAccountDetails, IDictionary<int, ITaxCode> _taxCodeDictionary, string defaultCurrencyCode, IEInvoiceContainer container);

		IEInvoiceSendPayload BuildResponsePayload(IEInvoiceRespondContainer container, ComplianceRegion region);
	}
}
