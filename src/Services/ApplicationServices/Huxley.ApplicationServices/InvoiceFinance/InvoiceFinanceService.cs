/*
 * Asks a remote invoice finance API whether this company file is eligible, after exchanging the
 * caller's user token for an access token. GetInvoiceFinancialState runs the request inside
 * LogAction, which times it and logs the duration and any error.
 * GetInvoiceFinanceEligibilityResponse first calls RetrieveIdamToken, then sends a GET for the
 * eligibility resource keyed by the data file GUID. The authentication context and the REST client
 * are built on first use and then reused by this service instance. Exceptions are caught in
 * LogAction, so a failed call gives the caller null rather than an exception.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.Serialization;
using Valnevik.IdentityModel.Clients.LiveDirectory;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.InvoiceFinance;
using VALNEVIK.Huxley.API.Services.InvoiceFinance;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Net;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.RestClient;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using static System.String;

namespace VALNEVIK.Huxley.ApplicationServices.InvoiceFinance
{
    [RegisterProfiledType(typeof(IInvoiceFinanceService))]
    [EndpointContract(typeof(IInvoiceFinanceService))]
    public class InvoiceFinanceService : ApplicationServiceBase, IInvoiceFinanceService
    {
        /// <summary>
        /// Builds the log line from the elapsed time, so LogAction can supply the time only after
        /// the call has finished.
        /// </summary>
        private delegate string LogActionMessage(long millisecondsTaken);

        /// <summary>
        /// Relative path passed to string.Format; {0} is replaced with the company file's data file
        /// GUID and resolved against the host set in CreateRestClient.
        /// </summary>
        private const string uri = @"/eligibility/{0}";

        private readonly ILogger _logger;

        private IAuthenticationContext _invoiceFinanceAuthenticationContext;

        private IHttpRestClient _invoiceFinanceHttpRestClient;    

        /// <summary>
        /// Built from the authorization server host on first access and then cached in the field
        /// for later token requests.
        /// </summary>
        private IAuthenticationContext InvoiceFinanceAuthenticationContext => _invoiceFinanceAuthenticationContext ?? (_invoiceFinanceAuthenticationContext = new AuthenticationContext(CompanyFile.Application.ConfigurationSettings.IdamConfigurationSettings.AuthorizationServerHost));

        /// <summary>
        /// CreateRestClient runs only once per instance, so the host and the default headers are
        /// fixed from that point on.
        /// </summary>
        private IHttpRestClient InvoiceFinanceHttpRestClient => _invoiceFinanceHttpRestClient ?? (_invoiceFinanceHttpRestClient = CreateRestClient());

        public InvoiceFinanceService(ICompanyFile cf) : base(cf)
        {
            // The readonly field is still null when the constructor runs, so it always ends up
            // holding the class logger.
            _logger = _logger ?? LogManager.GetCurrentClassLogger();
        }

        public IInvoiceFinanceState GetInvoiceFinancialState(string userToken, string userId)
        {
            // LogAction passes the elapsed milliseconds to the lambda, so a 350 ms call logs
            // "Time=350" next to the configured API URL.
            return LogAction(_logger, () => GetInvoiceFinanceEligibilityResponse(userToken, userId), x => "InvoiceFinancial:Get [Action=Get; " + $"Url={CompanyFile.Application.ConfigurationSettings.InvoiceFinanceApi}; Time={x}]");
        }

        private InvoiceFinanceEligibilityResponse GetInvoiceFinanceEligibilityResponse(string userToken, string userId)
        {
            // The token is obtained before every request, and any failure to get it is caught by
            // LogAction just like an HTTP failure.
            var idamToken = RetrieveIdamToken(userToken, userId);

            // The bearer header is added per request because the token depends on the calling
            // user, while the client itself is shared.
            return InvoiceFinanceHttpRestClient.GetJson<InvoiceFinanceEligibilityResponse>(string.Format(uri, CompanyFile.Licence.DataFileGuid), headers => headers.Add("Authorization", $"Bearer {idamToken}"));
        }

        private IHttpRestClient CreateRestClient()
        {
            var targetHost = CompanyFile.Application.ConfigurationSettings.InvoiceFinanceApi;
            // Default header that the client sends with every request it makes.
            var defaultHttpHeader = new StringDictionary {{"Accept", "application/*+json"}};
            return new HttpRestClient(targetHost, defaultHttpHeader);
        }

        /// <summary>
        /// Exchanges the user's token, together with the secondary client ID and secret, for an
        /// access token scoped to the invoice finance resource ID.
        /// </summary>
        private string RetrieveIdamToken(string userToken, string userId)
        {
            var idam = CompanyFile.Application.ConfigurationSettings.IdamConfigurationSettings;
            var clientCredential = new ClientCredential(idam.SecondaryClientId, idam.SecondaryClientSecret);
            var resourceId = CompanyFile.Application.ConfigurationSettings.InvoiceFinanceResourceId;
            var identityToken = new UserAssertion(userToken, userId);
            var result = InvoiceFinanceAuthenticationContext.AcquireToken(clientCredential, resourceId, identityToken);
            return result.AccessToken;
        }

        /// <summary>
        /// Runs the action and returns its result. The stopwatch exists only when a logger is
        /// present, which is why the finally block checks the logger again before stopping it. Any
        /// exception is logged and swallowed, and the duration line is written in both the success
        /// and the failure case.
        /// </summary>
        private static T LogAction<T>(ILogger logger, Func<T> action, LogActionMessage message)
        {
            Stopwatch stopwatch = null;
            if (logger != null)
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
            }
            try
            {
                return action();
            }
            catch (Exception e)
            {
                logger?.ErrorException("Call invoice finance service failed.", e);
            }
            finally
            {
                if (logger != null)
                {
                    stopwatch.Stop();
                    logger.Information(message(stopwatch.ElapsedMilliseconds));
                }
            }

            // Reached only after the catch, giving null for reference types such as the
            // eligibility response.
            return default(T);
        }
    }

    /// <summary>
    /// The DataMember names give the JSON field names; "entryUrl" is read into RedirectLink.
    /// </summary>
    [DataContract]
    public class InvoiceFinanceEligibilityResponse : IInvoiceFinanceState
    {
        [DataMember(Name = "eligible")]
        public bool Eligible { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "entryUrl")]
        public string RedirectLink { get; set; }
    }
}
