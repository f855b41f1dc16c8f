/*
 * Sends e-invoices, responses to e-invoices and business registrations to an external API, then
 * records the outcome in the company file. Each public entry point follows the same path: it
 * validates the incoming container into a result object, lazily creates the HTTP client from the
 * container's client certificate, builds or serialises a payload, posts it to the base URL joined
 * with a path, and returns the result. The result's Context and ResultCode describe the first
 * stage that failed. Sending an invoice also loads the sale event and gathers tax codes, the
 * customer card, bank details and the currency format to build the payload, checks it per
 * compliance region, and after a successful post appends a sent-status event to the sale event.
 * Registration instead stores the API key as a company preference. Services not supplied to the
 * constructor are created on first use and kept in fields, so one instance reuses them across
 * calls.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Forms;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Forms;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType(typeof(IEInvoiceContainerService), ProductCode.UnKnown, ComplianceRegion.UnKnown)]
	[EndpointContract(typeof(IEInvoiceContainerService))]
	public partial class EInvoiceContainerService : ApplicationServiceBase, IEInvoiceContainerService
	{
		/// <summary>
		/// This is a structure that represents an 'in-memory' version of the one key/value map, held in the Company Preferences
		/// </summary>
		public class EInvoiceAPPInfoMap
		{
			/// <summary>
			/// Must be set before the indexer is used, because the indexer enumerates it with LINQ,
			/// which throws on a null list.
			/// </summary>
			public List<EInvoiceAPPInfoMapEntry> Entries { get; set; }

			/// <summary>
			/// Returns the first entry whose APPKey matches exactly (ordinal, case-sensitive), or
			/// null when none matches; if keys repeat, only the first is ever found.
			/// </summary>
			public EInvoiceAPPInfoMapEntry this[string appKey] => Entries.FirstOrDefault(a => String.Equals(a.APPKey, appKey));
		}

		/// <summary>
		/// Mapping entry class for the <see cref="EInvoiceAPPInfoMap"/> class
		/// </summary>
		public class EInvoiceAPPInfoMapEntry
		{
			public string APPKey { get; set; }
			public string APPName { get; set; }
			public string APPApiUrlBase { get; set; }
			public string APPApiUrlPath { get; set; }
			public string APPApiResponseUrlPath { get; set; }
			public IEnumerable<string> CertificateThumbprints { get; set; }
		}

		private readonly ILogger _logger;
		private readonly IEInvoicePayloadBuilder _payloadBuilder;
		/// <summary>
		/// Not readonly because SetUpHttpClient assigns it lazily when no client was injected, and
		/// it is then kept for the life of this instance.
		/// </summary>
		private IEInvoiceHttpClient _httpClient;
		private ICardService _cardService;
		private ICompanyFile _companyFile;
		private ITaxCodeService _taxCodeService;
		private ISaleEventService _saleEventService;
		private ICompanySettingsService _companySettingsService;
		private IFormPaymentSettingsService _formPaymentSettingsService;
		private IPreferencesContainerService _preferencesContainerService;
		/// <summary>
		/// Starts empty and is replaced by TryBuildPayload only when the tax code service returns
		/// at least one code, so an empty reply leaves whatever an earlier call on this instance
		/// loaded.
		/// </summary>
		private IDictionary<int, ITaxCode> _taxCodeDictionary = new Dictionary<int, ITaxCode>();

		/// <summary>
		/// Passes every service as null, so each is created from CompanyFile.Application on first
		/// use, and the payload builder and HTTP client fall back to their default implementations.
		/// </summary>
		public EInvoiceContainerService(ICompanyFile cf)
			: this(cf, null, null, null, null, null, null, null, null, LogManager.GetCurrentClassLogger(null))
		{
		}

		/// <summary>
		/// Any of the services may be null, because each method that needs one fills its field
		/// lazily. The logger is used without a null check, so it must be supplied.
		/// </summary>
		public EInvoiceContainerService(ICompanyFile cf, ITaxCodeService taxCodeService, ICardService cardService, ISaleEventService saleEventService, IFormPaymentSettingsService formPaymentSettingsService,
			ICompanySettingsService companySettingsService, IEInvoiceHttpClient httpClient, IEInvoicePayloadBuilder payloadBuilder, IPreferencesContainerService preferencesContainerService, ILogger logger)
			: base(cf)
		{
			_taxCodeService = taxCodeService;
			_saleEventService = saleEventService;
			_cardService = cardService;
	        _companySettingsService = companySettingsService;
		    _formPaymentSettingsService = formPaymentSettingsService;
		    _payloadBuilder = payloadBuilder;
			_companyFile = cf;
			_httpClient = httpClient; 
			_preferencesContainerService = preferencesContainerService;
			_logger = logger;
		}

		/// <summary>
		/// The purpose of this method is to SEND an e-Invoice
		/// </summary>
		/// <param name="container"></param>
		/// <returns></returns>
		public ISendEInvoiceResult SendEInvoice(IEInvoiceContainer container)
		{
			// Each stage writes its reason into result and returns false, so the method stops at
			// the first failing stage and hands back the partly filled result instead of throwing;
			// only unexpected exceptions escape, after being logged.
			try
			{
				var result = new SendEInvoiceResult();

				// The || short-circuits, so when the base checks fail the invoice-specific checks
				// are not run and Context holds only the base errors.
				if (!TryValidateBaseContainer(container, result) ||
						!TryValidateEInvoiceContainer(container, result))
				{
					return result;
				}

				ISaleEvent saleEvent;

				// Must run before TryCreateOrUpdateSentAsEInvoiceEventProperty, which uses the
				// _saleEventService field this call fills.
				if (!TryLoadSaleEvent(container.SaleEventId, result, out saleEvent))
				{
					return result;
				}

				if (!ValidateSaleEvent(saleEvent, result))
				{
					return result;
				}

				// Must come before the send, because TrySendEInvoicePayload uses _httpClient
				// without a null check.
				SetUpHttpClient(container);

				EInvoicePayload invoicePayload;

				if (!TryBuildPayload(container, saleEvent, result, out invoicePayload))
				{
					return result;
				}

				// The region decides which business number ValidatePayload requires: ABN for AU,
				// and NZBN for every other region.
				var isAU = CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AU;

				// BypassValidation skips only the payload checks; the container checks above still
				// apply.
				if (!container.BypassValidation && !ValidatePayload(invoicePayload, result, isAU))
				{
					return result;
				}

				//send invoice 

				if (!TrySendEInvoicePayload(container.TrustedAPPThumbprints, container.APPEinvoiceApiUrlBase, container.APPEinvoiceSendApiUrlPath, invoicePayload, result))
				{
					return result;
				}

			    // Mark this sale event as an Einvoice event with a status of Sent As EInvoice
			    TryCreateOrUpdateSentAsEInvoiceEventProperty(container, saleEvent, result);

				// The boolean from recording the sent event is not checked, so a failure there is
				// only logged and the returned result reflects the send alone.
				return result;
			}
			catch (Exception e)
			{
				_logger.ErrorException("Unexpected Exception sending e-Invoice", e);
				// Rethrows after logging, keeping the original stack trace.
				throw;
			}
		}

		/// <summary>
		/// The purpose of this method is to SEND the EInvoice Registration request to APP - so that the Container can receive a pathway and use it.
		/// </summary>
		/// <param name="container"></param>
		/// <returns></returns>
		public ISendEInvoiceRegistrationResult SendEInvoiceRegistration(IEInvoiceRegistrationContainer container, string apiKey)
		{
			// IsSuccessful stays false unless every stage below succeeds.
			var result = new SendEInvoiceRegistrationResult();
			if (container == null || string.IsNullOrEmpty(apiKey))
			{
				// A non-empty apiKey is masked as *** in the message; only a null or empty key is
				// shown as passed.
				var error = $"Both container (passed as '{container}'), and apiKey (passed as '{(string.IsNullOrEmpty(apiKey) ? apiKey : "***")}') must have a value";
				_logger.Error(error);
				// Returns without setting Context, so the caller sees only IsSuccessful as false.
				return result;
			}

			try
			{
				if (!TryValidateRegistrationContainer(container, result))
				{
					return result;
				}

				SetUpHttpClient(container);

				if (!TrySendRegistrationPayload(container, result))
				{
					// The Context is set in the method above so just return
					return result;
				}

				// Runs only after the registration post returned a success status, so the key is
				// stored only in that case.
				if (!TryUpdateCompanyRegistration(apiKey))
				{
					// The Context is set in the method above so just return
					return result;
				}

				// Everything the has been successful.
				result.IsSuccessful = true;
				return result;
			}
			catch (Exception e)
			{
				_logger.ErrorException("Unexpected Exception sending e-Invoice registration", e);
				throw;
			}
		}

		/// <summary>
		/// Attempts to actually send the request to the registration API set in 
		/// the <paramref name="container"/>.
		/// </summary>
		/// <param name="container">Container that holds the Url of the API and the payload to send</param>
		/// <param name="result">On completion the <paramref name="result"/> will hold any error messages generated</param>
		/// <returns></returns>
		private bool TrySendRegistrationPayload(IEInvoiceRegistrationContainer container, ISendEInvoiceRegistrationResult result)
		{
			if (container == null)
			{
				const string error = "Can not Send a NULL container instance";
				_logger.Error(error);
				result.Context = error;
				return false;
			}

			string jsonPayload = null;
			try
			{
				// Serialises the whole container with Json.NET, so every public property of its
				// runtime type goes into the request body.
				jsonPayload = JsonConvert.SerializeObject(container);
			}
			catch (Exception ex)
			{
				const string exception = "Exception deserialising EInvoice container";
				_logger.ErrorException(exception, ex);
				result.Context = exception + " - " + ex;
				return false;
			}

			bool success = false;
			// Joins base and path with exactly one slash: a base ending in 'v1/' and a path
			// starting with '/register' give 'v1/register'. The new Uri below throws if the joined
			// text is not an absolute URI, and the catch turns that into a false return.
			string apiUrl = $"{container.APPEinvoiceApiUrlBase.TrimEnd('/')}/{container.APPEinvoiceRegistrationApiUrlPath.TrimStart('/')}";
			string postFailedMessage = $"Could not send EInvoice registration payload to APP API; url = '{apiUrl}'";
			try
			{
				var responseMessage = _httpClient.SendEInvoiceRegistrationAsync(new Uri(apiUrl), jsonPayload, container.TrustedAPPThumbprints);
				// Any non-success status counts as failure; its status code and reason phrase are
				// appended to the message stored in Context.
				success = responseMessage.IsSuccessStatusCode;
				if (!success)
				{
					var errorMessage = new StringBuilder(postFailedMessage);
					errorMessage.Append($", StatusCode = '{responseMessage.StatusCode}', ReasonPhrase = '{responseMessage.ReasonPhrase}'");
					postFailedMessage = errorMessage.ToString();
					_logger.Error(postFailedMessage);
					result.Context = postFailedMessage;
				}
			}
			catch (Exception ex)
			{
				// Network and URI errors land here; success is still false, so the method returns
				// false with the exception text in Context.
				string exception = $"Exception POSTing to APP API; url = '{apiUrl}'";
				_logger.ErrorException(exception, ex);
				result.Context = exception + " - " + ex;
			}

			return success;
		}

		/// <summary>
		/// The purpose of this method is to REJECT an e-Invoice (which is one which was either RECEIVED or SENT)
		/// </summary>
		/// <param name="container"></param>
		/// <returns></returns>
		public ISendEInvoiceResult RejectEInvoice(IEInvoiceRespondContainer container)
		{
		    // A rejection is sent as an ordinary response; the status and response codes in the
		    // container decide what is sent.
		    return SendEInvoiceResponse(container);
		}

        /// <summary>
        /// The purpose of this method is to REJECT an e-Invoice (which is one which was either RECEIVED or SENT)
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public ISendEInvoiceResult SendEInvoiceResponse(IEInvoiceRespondContainer container)
	    {
	        // 1- Validate the container

	        try
			{
				// Unlike SendEInvoice, no sale event is loaded; the payload is built only from the
				// container and the compliance region.
				var result = new SendEInvoiceResult();

				if (!TryValidateBaseContainer(container, result) ||
						!TryValidateEInvoiceRespondContainer(container, result))
				{
					return result;
				}

				SetUpHttpClient(container);

				// When no builder was injected, a default builder is created for this call only
				// and is not stored.
				var invoicePayload = (_payloadBuilder ?? new EInvoicePayloadBuilder()).BuildResponsePayload(container, CompanyFile.ProductProfile.ComplianceRegion);

				// The send's boolean is ignored here because TrySendEInvoicePayload already writes
				// Context and ResultCode when it fails.
				TrySendEInvoicePayload(container.TrustedAPPThumbprints, container.APPEinvoiceApiUrlBase, container.APPEinvoiceRespondApiUrlPath, invoicePayload, result);

				return result;
			}
			catch (Exception e)
			{
				_logger.ErrorException("Unexpected Exception rejecting e-Invoice", e);
				throw;
			}
		}


		#region Validate container and set up

		/// <summary>
		/// Checks the fields that send and respond containers share: base URL, trusted thumbprints
		/// and client certificate. Every check runs, so Context lists each problem on its own line;
		/// the container itself must be non-null.
		/// </summary>
		private bool TryValidateBaseContainer(IEInvoiceBaseContainer container, ISendEInvoiceResult result)
		{
			var isValid = true;

			StringBuilder sb = new StringBuilder();
			if (string.IsNullOrWhiteSpace(container.APPEinvoiceApiUrlBase))
			{
				var error = $"APPEinvoiceApiUrlBase (passed as '{container.APPEinvoiceApiUrlBase}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}
		
			// A null list and an empty list are rejected alike.
			if (container.TrustedAPPThumbprints == null || !container.TrustedAPPThumbprints.Any())
			{
				_logger.Error("Trusted APP thumbprint lists must not be empty");
				sb.AppendLine("Trusted APP thumbprint lists must not be empty");
				isValid = false;
			}

			if (container.ClientCertificate == null)
			{
				_logger.Error("A client certificate must be provided");
				sb.AppendLine("A client certificate must be provided");
				isValid = false;
			}


			if (!isValid)
			{
				result.Context = sb.ToString();
				result.ResultCode = SendEInvoiceResultCodes.InvoiceContainerInvalid;
			}

			return isValid;
		}

		private bool TryValidateEInvoiceContainer(IEInvoiceContainer container, ISendEInvoiceResult result)
		{
			// Checked first; it returns at once with InvoiceIdInvalid and no Context, so other
			// field errors are not reported for a zero or negative id.
			if (container.SaleEventId <= 0)
			{
				result.ResultCode = SendEInvoiceResultCodes.InvoiceIdInvalid;
				return false;
			}

			var isValid = true;

			StringBuilder sb = new StringBuilder();
			if (string.IsNullOrWhiteSpace(container.APPEinvoiceSendApiUrlPath))
			{
				var error = $"APPEInvoiceSendApiUrlPath (passed as '{container.APPEinvoiceSendApiUrlPath}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			if (string.IsNullOrWhiteSpace(container.APPDevKey))
			{
				var error = $"APPDevKey (passed as '{container.APPDevKey}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}


			if (!isValid)
			{
				result.Context = sb.ToString();
				result.ResultCode = SendEInvoiceResultCodes.InvoiceContainerInvalid;
			}

			return isValid;
		}

		/// <summary>
		/// BusinessNumber and InvoiceNumber use IsNullOrEmpty, so whitespace-only values pass,
		/// while the URL path must contain a non-space character.
		/// </summary>
		private bool TryValidateEInvoiceRespondContainer(IEInvoiceRespondContainer container, ISendEInvoiceResult result)
		{
			var isValid = true;

			StringBuilder sb = new StringBuilder();
			if (string.IsNullOrWhiteSpace(container.APPEinvoiceRespondApiUrlPath))
			{
				var error = $"APPEInvoiceRespondApiUrlPath (passed as '{container.APPEinvoiceRespondApiUrlPath}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			if (string.IsNullOrEmpty(container.BusinessNumber))
			{
				var error = $"BusinessNumber (passed as '{container.BusinessNumber}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			if (string.IsNullOrEmpty(container.InvoiceNumber))
			{
				var error = $"InvoiceNumber (passed as '{container.InvoiceNumber}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			// The status code must be one of the fixed list in IsValidStatusCode, and the response
			// code is then checked against that status; either failing produces one combined
			// message.
			if (!IsValidStatusCode(container.StatusCode) || !IsValidResponseCode(container.StatusCode, container.ResponseCode))
			{
				var error = $"StatusCode (passed as '{container.StatusCode}') and ResponseCode (passed as '{container.ResponseCode}' must have a valid value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			if (!isValid)
			{
				result.Context = sb.ToString();
				result.ResultCode = SendEInvoiceResultCodes.InvoiceContainerInvalid;
			}

			return isValid;
		}

        /// <summary>
        /// Creates the client only when none exists, so an injected client is used as is, and
        /// within one instance later containers' certificates are not applied.
        /// </summary>
        private void SetUpHttpClient(IEInvoiceBaseContainer container)
		{
			if (_httpClient == null)
			{
				_httpClient = new EInvoiceHttpClient(container.ClientCertificate);
			}
		}

		#endregion Validate container and set up

		#region Validate sale event and load taxcodes and customers

		private bool TryLoadSaleEvent(int saleEventRecordId, ISendEInvoiceResult result, out ISaleEvent saleEvent)
		{
			saleEvent = null;

			try
			{
				// Creates the service on first use and keeps it in the field, so later steps in
				// the same send reuse it.
				_saleEventService = _saleEventService ?? CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile);

				saleEvent = _saleEventService.GetItemById(saleEventRecordId);

				// A null item is treated as not found and reported with the same
				// InvoiceDoesNotExist code as a load exception, but with no exception text in
				// Context.
				if (saleEvent == null)
				{
					var error = $"Error loading Invoice with RecordId = {saleEventRecordId} - assuming Invoice does not exist";
					_logger.Error(error);
					result.Context = error;
					result.ResultCode = SendEInvoiceResultCodes.InvoiceDoesNotExist;

					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				var exception = $"Exception loading Invoice with RecordId = {saleEventRecordId}";
				_logger.ErrorException(exception, ex);
				result.Context = exception + " - " + ex;
				result.ResultCode = SendEInvoiceResultCodes.InvoiceDoesNotExist;

				return false;
			}
		}

		private bool ValidateSaleEvent(ISaleEvent saleEvent, ISendEInvoiceResult result)
		{
			return true;
		}

		#endregion Validate sale event and load taxcodes and customers

		#region Build Payload

		private bool TryBuildPayload(IEInvoiceContainer container, ISaleEvent saleEvent, ISendEInvoiceResult result, out EInvoicePayload invoicePayload)
		{
			invoicePayload = null;

			try
			{
				// Loads every tax code and indexes it by Id for the builder. Ids must be unique,
				// or ToDictionary throws and the catch reports InvoicePayloadNotCreated.
				_taxCodeService = _taxCodeService ?? CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile);
				var taxCodes = _taxCodeService.GetAllItems();
				if (taxCodes != null && taxCodes.Any())
				{
					_taxCodeDictionary = taxCodes.ToDictionary(a => a.Id);
				}
				// With no tax codes the payload cannot be built, so this throws into the catch
				// below rather than returning.
				if (_taxCodeDictionary == null || !_taxCodeDictionary.Any())
				{
					throw new ApplicationException("Could not load Tax Codes");
				}

				_cardService = _cardService ?? CompanyFile.Application.CreateService<ICardService>(CompanyFile);
                // A sale event with no card falls back to id 0; the lookup must then still yield
                // an ICustomer, or the build fails with the message below.
                int cardId = 0;
                if (saleEvent.CardId != null)
                {
                    cardId = saleEvent.CardId.Value;
                }
				// The cast uses as, so a card that exists but is not a customer is handled the
				// same as a missing one.
				var customer = _cardService.GetItemById(cardId) as ICustomer;

				if(customer == null)
				{
					throw new ApplicationException($"Customer with RecordId = {cardId} could not be loaded");
				}

				_formPaymentSettingsService = _formPaymentSettingsService ?? CompanyFile.Application.CreateService<IFormPaymentSettingsService>(CompanyFile);
				BankAccountDetails bankAccountDetails = null;
				// Bank details are optional; with no payment settings, null is passed on to the
				// builder.
				IFormPaymentSettings settings = _formPaymentSettingsService.GetFormPaymentSettings();
				if (settings != null)
				{
					bankAccountDetails = new BankAccountDetails
					{
						BankAccountName = settings.AccountName,
						BankAccountBSB = settings.BankNumber,
						BankAccountNumber = settings.AccountNumber
					};
				}
			
				_companySettingsService = _companySettingsService ?? CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
				var settingsCurrent = _companySettingsService.GetSettings();

				IEInvoicePayloadBuilder builder = _payloadBuilder ?? (new EInvoicePayloadBuilder());

				invoicePayload = builder.BuildSendPayload(saleEvent, customer, CompanyFile, bankAccountDetails, _taxCodeDictionary, settingsCurrent.CurrencyFormatCode, container);

				// A null payload makes this return false without writing anything to result.
				return invoicePayload != null;
			}
			catch (Exception ex)
			{
				var error = "Exception occurred building the EInvoicePayload";
				_logger.ErrorException(error, ex);
				result.Context = error + " - " + ex;
				result.ResultCode = SendEInvoiceResultCodes.InvoicePayloadNotCreated;
				return false;
			}
		}

		#endregion Build Payload

		#region Validate Payload

		/// <summary>
		/// Collects every missing field instead of stopping at the first, adding one code per
		/// problem. For example, an AU payload with an empty buyer ABN and two lines with blank tax
		/// codes adds BuyerABNNotPresent once and LineTaxCodeBlank twice, then sets
		/// PayloadinvalidDetailsMissing. SellerDetails, BuyerDetails, their Address, Lines and
		/// Attachments are used directly, so the builder must supply them non-null.
		/// </summary>
		private bool ValidatePayload(EInvoicePayload invoicePayload, ISendEInvoiceResult result, bool isAU)
		{
			// Guid.Empty and DateTime.MinValue serve as the not-set markers for the id and date
			// fields.
			if (Equals(invoicePayload.UID, Guid.Empty))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.UidNotPresent);
			}

			if (string.IsNullOrWhiteSpace(invoicePayload.InvoiceNumber))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.InvoiceNumberNotPresent);
			}

			if (String.IsNullOrWhiteSpace(invoicePayload.PaymentID))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.PaymentIdNotPresent);
			}

			if (DateTime.Equals(invoicePayload.InvoiceDate, DateTime.MinValue))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.InvoiceDateNotPresent);
			}

			if (DateTime.Equals(invoicePayload.DueDate, DateTime.MinValue))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.DueDateNotPresent);
			}

			if (Equals(invoicePayload.SellerDetails.ID, Guid.Empty))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.SellerIdNotPresent);
			}

			if (string.IsNullOrWhiteSpace(invoicePayload.SellerDetails.BusinessName))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.SellerBusinessNameNotPresent);
			}

			// Exactly one of ABN or NZBN is required for each party, chosen by isAU.
			if (isAU && string.IsNullOrWhiteSpace(invoicePayload.SellerDetails.ABN))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.SellerABNNotPresent);
			}

			if (!isAU && string.IsNullOrWhiteSpace(invoicePayload.SellerDetails.NZBN))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.SellerNZBNNotPresent);
			}


			if (string.IsNullOrWhiteSpace(invoicePayload.SellerDetails.Address.Country))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.SellerAddressCountryNotPresent);
			}

			if (Equals(invoicePayload.BuyerDetails.UID, Guid.Empty))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.BuyerUidNotPresent);
			}

			if (string.IsNullOrWhiteSpace(invoicePayload.BuyerDetails.BusinessName))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.BuyerBusinessNameNotPresent);
			}

			if (isAU && string.IsNullOrWhiteSpace(invoicePayload.BuyerDetails.ABN))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.BuyerABNNotPresent);
			}

			if (!isAU && string.IsNullOrWhiteSpace(invoicePayload.BuyerDetails.NZBN))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.BuyerNZBNNotPresent);
			}

			if (string.IsNullOrWhiteSpace(invoicePayload.BuyerDetails.Address.Country))
			{
				result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.BuyerAddressCountryNotPresent);
			}

			foreach (var invoiceLine in invoicePayload.Lines)
			{
				if (String.IsNullOrWhiteSpace(invoiceLine.TaxCode))
				{
					result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.LineTaxCodeBlank);
				}
			}
		
			foreach (var invoiceAttachment in invoicePayload.Attachments)
			{
				if (string.IsNullOrWhiteSpace(invoiceAttachment.DocumentName))
				{
					result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.AttachmentDocumentNameNotPresent);
				}
				if (string.IsNullOrWhiteSpace(invoiceAttachment.MimeType))
				{
					result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.AttachmentMimeTypeNotPresent);
				}
				if (string.IsNullOrWhiteSpace(invoiceAttachment.Base64EncodedDocument))
				{
					result.ValidationErrorCodes.Add(EInvoiceValidationErrorCodes.AttachmentDocumentNotPresent);
				}

			}

			// The list starts empty on the fresh result each SendEInvoice call creates, so any
			// code here came from the checks above.
			if (result.ValidationErrorCodes.Any())
			{
				result.ResultCode = SendEInvoiceResultCodes.PayloadinvalidDetailsMissing;
				return false;
			}

			return true;
		}

		#endregion Validate Payload

		#region Validate and send registration container

		/// <summary>
		/// Every rule runs, so Context lists all failures one per line, but unlike the invoice
		/// checks no ResultCode is set. Either Abn or Nzbn is enough on its own.
		/// </summary>
		private bool TryValidateRegistrationContainer(IEInvoiceRegistrationContainer container, ISendEInvoiceRegistrationResult result)
		{
			var isValid = true;

			StringBuilder sb = new StringBuilder();
			if (string.IsNullOrWhiteSpace(container.APPEinvoiceApiUrlBase) || string.IsNullOrWhiteSpace(container.APPEinvoiceRegistrationApiUrlPath))
			{
				var error = $"Both APPEinvoiceApiUrlBase (passed as '{container.APPEinvoiceApiUrlBase}'), and APPEinvoiceRegistrationApiUrlPath (passed as '{container.APPEinvoiceRegistrationApiUrlPath}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			if (container.BusinessFileGuid == Guid.Empty)
			{
				_logger.Error("A business file id must be provided");
				sb.AppendLine("A business file id must be provided");
				isValid = false;
			}

			if (string.IsNullOrEmpty(container.BusinessName))
			{
				_logger.Error("A business name must be provided");
				sb.AppendLine("A business name must be provided");
				isValid = false;
			}

			if (string.IsNullOrWhiteSpace(container.Abn) && string.IsNullOrWhiteSpace(container.Nzbn))
			{
				var error = $"Either Abn (passed as '{container.Abn}'), or Nzbn (passed as '{container.Nzbn}') must have a value";
				_logger.Error(error);
				sb.AppendLine(error);
				isValid = false;
			}

			if (string.IsNullOrWhiteSpace(container.CountryCode))
			{
				_logger.Error("A country code must be provided");
				sb.AppendLine("A country code must be provided");
				isValid = false;
			}

			// Location itself must be non-null; only its State and Postcode are tested.
			if (string.IsNullOrWhiteSpace(container.Location.State) || string.IsNullOrWhiteSpace(container.Location.Postcode))
			{
				_logger.Error("Both state and postcode must be provided");
				sb.AppendLine("Both state and postcode must be provided");
				isValid = false;
			}

			if (container.TrustedAPPThumbprints == null || !container.TrustedAPPThumbprints.Any())
			{
				_logger.Error("Trusted APP thumbprint lists must not be empty");
				sb.AppendLine("Trusted APP thumbprint lists must not be empty");
				isValid = false;
			}

			if (container.ClientCertificate == null)
			{
				_logger.Error("A client certificate must be provided");
				sb.AppendLine("A client certificate must be provided");
				isValid = false;
			}

			if (!isValid)
			{
				result.Context = sb.ToString();
			}

			return isValid;
		}

		#endregion Validate and send registration container

		#region Validate and send payload

		/// <summary>
		/// Shared by send and respond. It serialises the payload with the payload's own ToJson,
		/// posts it to the base joined with the path, and sets RaydiantUnableToProcess on any
		/// failure. A non-success status and an exception both end as false and differ only in the
		/// Context text.
		/// </summary>
		private bool TrySendEInvoicePayload(IEnumerable<string> trustedAPPThumbprints, string apiUrlBase, string apiUrlPath, IEInvoiceSendPayload invoicePayload, ISendEInvoiceResult result)
		{
			if (invoicePayload == null)
			{
				const string error = "Can not Send a NULL payload instance";
				_logger.Error(error);
				result.Context = error;
				result.ResultCode = SendEInvoiceResultCodes.RaydiantUnableToProcess;
				return false;
			}

			string stringPayload = null;
			try
			{
				stringPayload = invoicePayload.ToJson();
			}
			catch (Exception ex)
			{
				const string exception = "Exception deserialising EInvoice payload";
				_logger.ErrorException(exception, ex);
				result.Context = exception + " - " + ex;
				result.ResultCode = SendEInvoiceResultCodes.RaydiantUnableToProcess;
				return false;
			}

			bool success = false;
			// Same one-slash joining as the registration URL; both parts must be non-null, which
			// the container checks ensure before this runs.
			string apiUrl = $"{apiUrlBase.TrimEnd('/')}/{apiUrlPath.TrimStart('/')}";
			string postFailedMessage = $"Could not send EInvoice payload to APP API; url = '{apiUrl}'";
			try
			{
				var responseMessage = _httpClient.SendEInvoiceAsync(new Uri(apiUrl), stringPayload, trustedAPPThumbprints);
				success = responseMessage.IsSuccessStatusCode;
				if (!success)
				{
					var errorMessage = new StringBuilder(postFailedMessage);
					errorMessage.Append($", StatusCode = '{responseMessage.StatusCode}', ReasonPhrase = '{responseMessage.ReasonPhrase}'");
					postFailedMessage = errorMessage.ToString();
					_logger.Error(postFailedMessage);
					result.Context = postFailedMessage;
				}
			}
			catch (Exception ex)
			{
				string exception = $"Exception POSTing to APP API; url = '{apiUrl}'";
				_logger.ErrorException(exception, ex);
				result.Context = exception + " - " + ex;
			}

			// Covers both the bad-status branch and the exception branch, since success is still
			// false after either.
			if (!success)
			{
				result.ResultCode = SendEInvoiceResultCodes.RaydiantUnableToProcess;
			}

			return success;
		}

        #endregion Validate and send payload

        #region Create or Update EInvoiceSentAsEvent
        /// <summary>
	    /// This method is to add an EInvoice event with status of SentAsEInvoice to the invoice and save it.
	    /// </summary>
	    /// <param name="container"></param>
	    /// <param name="saleEvent"></param>
	    /// <param name="result">Result Container</param>
	    private bool TryCreateOrUpdateSentAsEInvoiceEventProperty(IEInvoiceContainer container, ISaleEvent saleEvent, ISendEInvoiceResult result)
	    {
            // string.Format with no arguments returns this text unchanged, since it contains no
            // braces.
            const string SetErrorMessage = "Exception inserting a INTRNL_SENT_AS_EINVOICE property for the invoice";

            try
            {
                // Add a 'sent as einvoice' event to the invoice
                var newEvent =  new EInvoiceEvent
                {
                    DateOccurred = DateTime.Now,
                    APPDevKey = container.APPDevKey,
                    StatusCode = "INTRNL_SENT_AS_EINVOICE"
                };

                // The event is stamped with local time and the container's APPDevKey, then the
                // whole sale event is saved.
                saleEvent.AddEInvoiceEvent(newEvent);

                // Uses the service instance TryLoadSaleEvent filled, so that call must have run
                // first.
                _saleEventService.UpdateItem(saleEvent);

                return true;
            }
            catch (Exception e)
            {
                _logger.ErrorException(
                    string.Format(SetErrorMessage),
                    e);
                // Failure is only logged; result keeps whatever the send stage wrote.
                return false;
            }

           
	    }
		#endregion Create or Update EInvoiceSentAsEvent

		#region Update Company Preferences

		/// <summary>
		/// Attempts to save the registration api key as the EInvoiceAPPInfo company preference
		/// into the <see cref="ICompanyFile"/>
		/// </summary>
		/// <param name="apiKey">Api returned for successful registration</param>
		/// <returns>True - if the company preference is updated successfully</returns>
		private bool TryUpdateCompanyRegistration(string apiKey)
		{
			try
			{
				// Creates the preferences service on first use.
				_preferencesContainerService = _preferencesContainerService ?? CompanyFile.Application.CreateService<IPreferencesContainerService>(CompanyFile);

				// Writes the API key as the value of the EInvoiceAPPInfo company preference,
				// passing null for the middle argument.
				_preferencesContainerService.ChangeCompanyPreference("EInvoiceAPPInfo", null, apiKey);
				return true;
			}
			catch (Exception ex)
			{
				_logger.ErrorException($"Exception updating company preference EInvoiceAPPInfo", ex);
				// Returns false without writing Context, so the registration result shows only
				// IsSuccessful as false.
				return false;
			}
		}

		#endregion Update Company Preferences

		#region STATUS CODES

		private static bool IsValidStatusCode(string statusCode)
		{
			// Exact, case-sensitive membership test; 'PD with PPD' is a single value, and null is
			// not in the list, so it fails.
			return new[] { "AB", "AP", "RE", "IP", "UQ", "CA", "PD", "PD with PPD" }.Contains(statusCode);
		}

		#endregion STATUS CODES

	}
}
