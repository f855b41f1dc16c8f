/*
 * Posts a JSON body to a URI through one HttpClient and blocks until the response arrives. The
 * server's TLS certificate is accepted only when its thumbprint is in the list passed to the send
 * call. That list is stored in a field that the handler's validation callback reads during the
 * request. Failed posts go through Retry, which collects each exception and throws them together
 * once attempts run out.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public class EInvoiceHttpClient : IEInvoiceHttpClient
	{
		private readonly HttpClient HttpClient;
		private readonly HttpClientHandler Handler;
		private IEnumerable<string> TrustedThumbprints;
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Because the post is awaited through .Result, the real failure is in InnerException. A
		/// cancellation whose token differs from the send call's token, which never cancels, is
		/// treated as a timeout. A request failure wrapping a WebException also returns true.
		/// </summary>
		private static readonly Func<Exception, CancellationToken, bool> ShouldRetryHandler = (e, ct) =>
		{
			var shouldRetry = false;

			if (e.InnerException is TaskCanceledException taskCanceledException)
			{
				shouldRetry = taskCanceledException.CancellationToken != ct;
			}

			if (e.InnerException is HttpRequestException httpRequestException)
			{
				shouldRetry = httpRequestException.InnerException is WebException;
			}

			return shouldRetry;
		};

		private EInvoiceHttpClient()
		{
			Handler = new HttpClientHandler
			{
				ServerCertificateCustomValidationCallback = (message, cert, arg3, arg4) =>
				{
					var thumbprint = cert.Thumbprint;

					var thumbprintTrusted = TrustedThumbprints
						.Contains(thumbprint, StringComparer.InvariantCultureIgnoreCase);

					if (!thumbprintTrusted)
					{
						Logger.Warning($"Certificate with thumbprint '{thumbprint}' is not trusted, could not send EInvoice");
					}

					return thumbprintTrusted;
				}
			};

			HttpClient = new HttpClient(Handler) { Timeout = TimeSpan.FromSeconds(45) };

			HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		}

		public EInvoiceHttpClient(X509Certificate2 clientCertificate) : this()
		{
			// A null certificate, or one already in the handler's collection, is skipped, so it is
			// never added twice.
			if (clientCertificate != null && !Handler.ClientCertificates.Contains(clientCertificate))
			{
				Handler.ClientCertificates.Add(clientCertificate);
			}
		}

		public HttpResponseMessage SendEInvoiceRegistrationAsync(Uri uri, string jsonBody, IEnumerable<string> trustedThumbprints)
		{
			return SendEInvoiceAsync(uri, jsonBody, trustedThumbprints);
		}

		public HttpResponseMessage SendEInvoiceAsync(Uri uri, string jsonBody, IEnumerable<string> trustedThumbprints)
		{
			// Set before posting because the certificate callback checks this request's server
			// against whatever list this field holds at handshake time.
			TrustedThumbprints = trustedThumbprints;
			var message = new HttpRequestMessage(HttpMethod.Post, uri);
			var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
			message.Content = content;
			var cancellationToken = new CancellationToken();

			var retryMssg = $"Could not send EInvoice payload to APP API; url = '{uri}'";

			return Retry(retryMssg,
				() => HttpClient.PostAsync(uri, content, cancellationToken).Result,
				ex => ShouldRetryHandler(ex, cancellationToken));
		}

		/// <summary>
		/// Total attempts are numRetries + 1: with the default 3, attempts 1 to 4 run before an
		/// AggregateException of all four exceptions is thrown. A true result from exceptionHandler
		/// adds a wait of retryIntervalInMilliseconds before the next attempt; a false result only
		/// skips that wait.
		/// </summary>
		private T Retry<T>(string retryExceptionPrefix, Func<T> func, Func<Exception, bool> exceptionHandler, int numRetries = 3, int retryIntervalInMilliseconds = 500)
		{
			var exceptions = new List<Exception>();
			var totalNumRetries = numRetries;

			var attempt = 1;
			do
			{
				try
				{
					return func();
				}
				catch (Exception e)
				{
					Logger.Information($"{retryExceptionPrefix} on attempt number {attempt}/{totalNumRetries}; Exception.Message = '{e.Message}'");

					exceptions.Add(e);

					if (exceptionHandler(e))
					{
						Thread.Sleep(retryIntervalInMilliseconds);
					}
				}
				attempt++;
			} while (numRetries-- > 0);

			throw new AggregateException(exceptions);
		}
	}
}
