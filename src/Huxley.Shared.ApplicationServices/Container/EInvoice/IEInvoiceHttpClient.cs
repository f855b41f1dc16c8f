/*
 * Sends an e-invoice or a registration as a JSON body to a URI with certificate strings, returning
 * the HTTP response.
 */
using System.Collections.Generic;
using System.Net.Http;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public interface IEInvoiceHttpClient
	{
		HttpResponseMessage SendEInvoiceAsync(System.Uri uri, string jsonBody, IEnumerable<string> certs);
		HttpResponseMessage SendEInvoiceRegistrationAsync(System.Uri uri, string jsonBody, IEnumerable<string> certs);
	}
}
