namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography.X509Certificates;
	using VALNEVIK.Huxley.API.ApplicationServices.Container;

	/// <inheritdoc />
	public class EInvoiceRegistrationContainer : IEInvoiceRegistrationContainer
	{
		/// <inheritdoc />
		public string APPEinvoiceApiUrlBase { get; set; }

		/// <inheritdoc />
		public string APPEinvoiceRegistrationApiUrlPath { get; set; }

		/// <inheritdoc />
		public bool RegisterForReceiveInvoiceResponse { get; set; } = true;

		/// <inheritdoc />
		public Guid BusinessFileGuid { get; set; }

		/// <inheritdoc />
		public string BusinessName { get; set; }

		/// <inheritdoc />
		public string Abn { get; set; }

		/// <inheritdoc />
		public string Nzbn { get; set; }

		/// <inheritdoc />
		public string CountryCode { get; set; }

		/// <inheritdoc />
		public Location Location { get; set; }

		/// <inheritdoc />
		public bool RegisterForInvoiceReceive { get; set; }

		/// <inheritdoc />
		[Newtonsoft.Json.JsonIgnore]
		public X509Certificate2 ClientCertificate { get; set; }

		/// <inheritdoc />
		public IEnumerable<string> TrustedAPPThumbprints { get; set; }
	}
}
