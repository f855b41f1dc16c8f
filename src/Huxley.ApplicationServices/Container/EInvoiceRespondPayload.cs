/*
 * Defines the JSON payloads for an e-invoice response, with shared fields in an abstract base and
 * one subclass adding an ABN, the other an NZBN. ToJson serializes the runtime object, so subclass
 * fields are included.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public abstract class BaseEInvoiceRespondPayload : IEInvoiceSendPayload
	{
		public string InvoiceNumber { get; set; }

		public DateTime Timestamp { get; set; }

		public string StatusCode { get; set; }

		public string ResponseCode { get; set; }

		public string ResponseReason { get; set; }

		public string ToJson()
		{
			// The format keeps only the date part, so any time of day in Timestamp is dropped from
			// the JSON.
			return JsonConvert.SerializeObject(this, new IsoDateTimeConverter
			{
				DateTimeFormat = "yyyy-MM-dd"
			});
		}
	}

	public class EInvoiceRespondAUPayload : BaseEInvoiceRespondPayload
	{
		public string ABN { get; set; }
	}

	public class EInvoiceRespondNZPayload : BaseEInvoiceRespondPayload
	{
		public string NZBN { get; set; }
	}
}
