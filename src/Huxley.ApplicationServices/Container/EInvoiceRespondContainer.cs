/*
 * Holds the data for an e-invoice response: invoice and status fields, the respond API's base URL
 * and path, and a client certificate and trusted thumbprint list of the same types
 * EInvoiceHttpClient takes.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public class EInvoiceRespondContainer : IEInvoiceRespondContainer
	{
		#region Common EInvoice container properties

		public string BusinessNumber { get; set; }
		
		public string InvoiceNumber { get; set; }

		public DateTime? Timestamp { get; set; }

		public string StatusCode { get; set; }

		public string ResponseCode { get; set; }

		public string ResponseReason { get; set; }

		public string APPEinvoiceApiUrlBase { get; set; }

		public string APPEinvoiceRespondApiUrlPath { get; set; }

		#endregion

		public X509Certificate2 ClientCertificate { get; set; }

		public IEnumerable<string> TrustedAPPThumbprints { get; set; }
	}
}
