namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System.Collections.Generic;
	using System.Security.Cryptography.X509Certificates;
	using VALNEVIK.Huxley.API.ApplicationServices.Container;

	/// <inheritdoc />
	public class EInvoiceContainer : IEInvoiceContainer
	{
		/// <inheritdoc />
		public int SaleEventId { get; set; }

		/// <inheritdoc />
		public string APPEinvoiceApiUrlBase { get; set; }

		/// <inheritdoc />
		public string APPEinvoiceSendApiUrlPath { get; set; }

		/// <inheritdoc />
		public string APPDevKey { get; set; }

		/// <inheritdoc />
		public bool BypassValidation { get; set; }

		/// <inheritdoc />
		public X509Certificate2 ClientCertificate { get; set; }

		/// <inheritdoc />
		public IEnumerable<string> TrustedAPPThumbprints { get; set; }

		/// <inheritdoc />
		public IEnumerable<IEInvoiceAttachment> Attachments { get; set; }
	}
}
