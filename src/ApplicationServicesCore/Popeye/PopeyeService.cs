/*
 * Fetches BPay details, an online invoice URL and an invoice copy link from a remote invoice API
 * over HTTP, and forwards validation to the application's validation service. Settings are built
 * on first use from application configuration, and each request gets a fresh REST client unless
 * one was injected through the constructor. Every fetch joins a path and query onto the configured
 * base URL, waits for the reply and deserializes the JSON into a concrete result class. Any
 * exception in that process makes the method return null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Popeye;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Collection;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.RestClient;

namespace VALNEVIK.Huxley.ApplicationServices.Popeye
{
   [RegisterProfiledType(typeof(IPopeyeService))]
   [EndpointContract(typeof(IPopeyeService))]
   public class PopeyeService : ApplicationServiceBase, IPopeyeService
   {
      #region Private Fields
      /// <summary>
      /// When set, GetHttpClient returns this client for every request instead of building a new
      /// one.
      /// </summary>
      private IHttpRestClient _httpRestClient;
      /// <summary>
      /// Filled by SetupPopeyeConfiguration on the first read of PopeyeConfigurationSettings, then
      /// reused.
      /// </summary>
      private IPopeyeConfigurationSettings _popeyeConfigurationSettings;
      /// <summary>
      /// Created and cached on first access through ValidationService.
      /// </summary>
      private ISAPIValidationService _validationService;
      #endregion

      #region Constructor & destructor

      /// <summary>
      /// Creates a new instance of the POPEYE service
      /// </summary>
      /// <param name="cf">The company</param>
      /// <param name="httpRestClient">(optional) Http rest client used to make requests to the Popeye API</param>
      /// <remarks>
      /// This constructor should ONLY be used be used in the Brivodex Api Project.
      /// In the unit test of this service where we need to set an expectation on the RestClient we need to 
      /// set the _httpRestClient, which is not settable in any other way.
      /// </remarks>
      public PopeyeService(ICompanyFile cf, IHttpRestClient httpRestClient = null)
         : base(cf)
      {
         _httpRestClient = httpRestClient;
      }
      #endregion
      #region Private Properties/Methods
      /// <summary>
      /// Every request method reads settings through this property, so the first request triggers
      /// the setup.
      /// </summary>
      private IPopeyeConfigurationSettings PopeyeConfigurationSettings
      {
         get
         {
            if (_popeyeConfigurationSettings == null)
            {
               SetupPopeyeConfiguration();
            }
            return _popeyeConfigurationSettings;
         }
      }

      private void SetupPopeyeConfiguration()
      {
         // Key and URL come from the application settings; the timeout is fixed at ten minutes (0
         // days, 0 hours, 10 minutes, 0 seconds).
         _popeyeConfigurationSettings = new PopeyeConfigurationSettings
                                           {
                                              ApiKey = CompanyFile.Application.ConfigurationSettings.PopeyeApiDeveloperKey,
                                              BaseUrl = CompanyFile.Application.ConfigurationSettings.PopeyeApiUrl,
                                              RequestTimeout = new TimeSpan(0, 0, 10, 0)
                                           };
      }
      /// <summary>
      /// Callers wrap the returned client in a using block, so a newly built client lasts for a
      /// single request.
      /// </summary>
      private IHttpRestClient GetHttpClient(IPopeyeConfigurationSettings popeyeConfigurationSettings)
      {
         // testing support
         if (_httpRestClient != null)
         {
            return _httpRestClient;
         }
         StringDictionary headers = new StringDictionary();
         // The key header is added only when a key is configured; an empty key sends no such
         // header.
         if (!string.IsNullOrEmpty(popeyeConfigurationSettings.ApiKey))
         {
            headers.Add("x-myobapi-key", popeyeConfigurationSettings.ApiKey);
         }
         // Passes default(X509Certificate2), which is null, so no client certificate is given.
         return new HttpRestClient(popeyeConfigurationSettings.BaseUrl, headers, default(X509Certificate2), popeyeConfigurationSettings.RequestTimeout);
      }
      /// <summary>
      /// The cast requires the created validation service to also implement ISAPIValidationService;
      /// otherwise the first access throws InvalidCastException.
      /// </summary>
      private ISAPIValidationService ValidationService => _validationService ?? (_validationService = (ISAPIValidationService)CompanyFile.Application.CreateService<IValidationService>(CompanyFile));
      #endregion
      #region IValidator Implementation

      public IEnumerable<IValidationResult> Validate(object entity)
      {
         // An empty property list asks for whole-object validation.
         return ValidationService.Validate(entity, Enumerable.Empty<string>());
      }

      public IEnumerable<IValidationResult> Validate(object entity, string propertyName)
      {
         // Wraps the single name in a one-element array for the underlying service.
         return ValidationService.Validate(entity, new[] { propertyName });
      }

      public IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type t)
      {
         return ValidationService.GetValidationRules(t);
      }

      /// <summary>
      /// Validates each name on its own and appends the results in list order. An empty list
      /// returns no results, and a repeated name is validated twice.
      /// </summary>
      public IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames)
      {
         List<IValidationResult> results = new List<IValidationResult>();

         foreach (string propertyName in propertyNames)
         {
            results.AddRange(Validate(entity, propertyName));
         }

         return results;
      }
      #endregion IValidator Implementation

      /// <summary>
      /// Places the invoice id in the path and the company id, amount, due date and invoice number
      /// in the query, each inserted as its default string form.
      /// </summary>
      public IBPayDetails GetBPayDetails(PopeyeAPIBPayInfo popeyeApiBPayInfo)
      {
         using (IHttpRestClient restClient = GetHttpClient(PopeyeConfigurationSettings))
         {
            // The base URL is joined directly to "invoice/", so it must end with "/"; a base
            // ending ".../api/" gives ".../api/invoice/42/invoice-crn?company_id=...".
            var url = $"{PopeyeConfigurationSettings.BaseUrl}invoice/{popeyeApiBPayInfo.InvoiceId}/invoice-crn?company_id={popeyeApiBPayInfo.CompanyId}&amount={popeyeApiBPayInfo.Amount}&due_date={popeyeApiBPayInfo.DueDate}&invoice_number={popeyeApiBPayInfo.InvoiceNumber}";
            try
            {
               // Waits up to RequestTimeout for the response before deserializing.
               return restClient.Get(url).WaitForResponseAndDeserializeAsJson<BPayDetails>(PopeyeConfigurationSettings.RequestTimeout);
            }
            catch (Exception)
            {
               // BPayDetails is a class, so this returns null; timeouts, HTTP failures and bad
               // JSON all end here.
               return default(BPayDetails);
            }
         }
      }

      public IOnlineInvoiceUrl GetOnlineInvoiceURL(PopeyeAPIInvoiceUrlInfo popeyeAPIInvoiceURLInfo)
      {
         using (IHttpRestClient restClient = GetHttpClient(PopeyeConfigurationSettings))
         {
            // The form name is decoded and then encoded again, so it is encoded exactly once
            // whether it arrives raw or already encoded. For example, "My%20Form" and "My Form"
            // both become "My+Form".
            var decodedFormName = WebUtility.UrlDecode(popeyeAPIInvoiceURLInfo.FormName);
            var url = $"{PopeyeConfigurationSettings.BaseUrl}invoice/{popeyeAPIInvoiceURLInfo.InvoiceId}/business/{popeyeAPIInvoiceURLInfo.CompanyId}/generate-view-url?formName={WebUtility.UrlEncode(decodedFormName)}&source={popeyeAPIInvoiceURLInfo.Source}";
            try
            {
               // OnlineInvoiceUrl's attributes map encryptedUrl, and its converter turns the
               // base64 qrCode into bytes.
               return restClient.Get(url).WaitForResponseAndDeserializeAsJson<OnlineInvoiceUrl>(PopeyeConfigurationSettings.RequestTimeout);
            }
            catch (Exception)
            {
               return default(OnlineInvoiceUrl);
            }
         }
      }

      public IOnlineInvoiceCopyLink GetOnlineInvoiceCopyLink(PopeyeAPIOnlineInvoiceCopyLinkInfo popeyeAPIOnlineInvoiceCopyLinkInfo)
      {
         using (IHttpRestClient restClient = GetHttpClient(PopeyeConfigurationSettings))
         {
            try
            {
               // URL generation happens inside the try block, so a failure there also returns
               // null, such as a licence with no DataFileGuid.
               return restClient.Get(GeneratePopeyeCopyLinkUrl(popeyeAPIOnlineInvoiceCopyLinkInfo)).WaitForResponseAndDeserializeAsJson<OnlineInvoiceCopyLink>(PopeyeConfigurationSettings.RequestTimeout);
            }
            catch (Exception)
            {
               return default(OnlineInvoiceCopyLink);
            }
         }
      }

      /// <summary>
      /// Identifies the invoice by the licence's data-file GUID and the invoice number instead of
      /// the invoice id used by the other requests.
      /// </summary>
      private string GeneratePopeyeCopyLinkUrl(PopeyeAPIOnlineInvoiceCopyLinkInfo popeyeAPIOnlineInvoiceCopyLinkInfo)
      {
         // Atm we remove the prefix and get the datafileguid from CF/License
         Guid datafileGuid = CompanyFile.Licence.DataFileGuid.Value;
         // atm there's not much of a point to having this in payload, but in future hopefully we won't rely on it so much.
         int invoiceNumber = popeyeAPIOnlineInvoiceCopyLinkInfo.InvoiceNumber;
         CompanyDefaultFormType defaultFormType = popeyeAPIOnlineInvoiceCopyLinkInfo.DefaultFormType;
         // Falls back to the stored last-used form for the default form type only when FormName is
         // null; an empty name is kept. The name is encoded here without being decoded first.
         var formName = WebUtility.UrlEncode(
            popeyeAPIOnlineInvoiceCopyLinkInfo.FormName ??
            CompanyFile.Application.CreateService<ICompanyDefaultFormContainerService>(CompanyFile).GetStoredLastUsedFormsValue(defaultFormType));
         return $"{PopeyeConfigurationSettings.BaseUrl}invoice/business/{datafileGuid}/invoice/{invoiceNumber}/urls-generation?formName={formName}";
      }
   }
}
