/*
 * Exposes the employee-benefits calls for a company file by mapping each one to a business-scoped
 * path on the onboarding service. Each method makes a fresh correlation GUID, puts the data file
 * GUID into its path template and builds a log prefix with the full URL. It then hands the call to
 * the lazily created API client. Four methods issue GET requests and the backfill issues a PUT.
 * All return null when the token is unavailable, the call fails or times out, or the body is
 * empty.
 */
using System;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Flare;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Flare.Common;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Services.Flare;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.ApplicationServices.Flare;

/// <summary>
/// The attributes register this class against IEmployeeBenefitsService for the Local product code
/// and compliance region.
/// </summary>
[RegisterProfiledType(
    typeof(IEmployeeBenefitsService),
    ProductCode.Local,
    ComplianceRegion.Local)]
[EndpointContract(typeof(IEmployeeBenefitsService))]
public class EmployeeBenefitsService : ApplicationServiceBase, IEmployeeBenefitsService
{
    /// <summary>
    /// Each template has the data file GUID as its single placeholder, so
    /// "/businesses/{0}/benefit-url" becomes "/businesses/&lt;guid&gt;/benefit-url", relative to
    /// the configured base URL.
    /// </summary>
    public const string EmployeeBenefitsConsentStateUri = "/businesses/{0}/benefit-consent";
    public const string EmployeeBenefitsUrlUri = "/businesses/{0}/benefit-url";
    public const string EmployeeBenefitsEmployeeCheckUri = "/businesses/{0}/benefit-employee-check";
    public const string EmployeeBenefitsBackfillUri = "/businesses/{0}/benefit-backfill";
    public const string EmployeeBenefitsTaskSummaryUri = "/businesses/{0}/salary-packaging/task-summary";
    private readonly ILogger _logger;

    /// <summary>
    /// Created on first use and reused afterwards, so its token cache persists across calls made
    /// through this service instance.
    /// </summary>
    private IFlareOnboardingApiClient _flareOnboardingApiClient;

    private IFlareOnboardingApiClient FlareOnboardingApiClient =>
        _flareOnboardingApiClient ??= FlareServiceUtil.CreateFlareOnboardingApiClient(CompanyFile);
    
    public EmployeeBenefitsService(ICompanyFile cf) : base(cf)
    {
        _logger ??= LogManager.GetCurrentClassLogger();

    }
    
    public IEmployeeBenefitsConsentState GetEmployeeBenefitsConsentState(string userToken, string userId)
    {
        // The correlation id links the token service logs, the request-id header and this call's
        // log lines.
        var correlationId = Guid.NewGuid().ToString();
        var endpoint =
            string.Format(EmployeeBenefitsConsentStateUri,
                CompanyFile.Licence.DataFileGuid);

        // The URL here is only for logging; the request itself uses the relative endpoint against
        // the client's base URL.
        var logMessage =
            $"[CorrelationId: {correlationId}]; flare EmployeeBenefitsService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{endpoint}";
        
        // No default is supplied, so failures reach the caller as null.
        return FlareOnboardingApiClient
            .Get<EmployeeBenefitsConsentStateResponse>(endpoint, userToken, userId, correlationId,
                logMessage);
    }

    public IEmployeeBenefitsUrl GetEmployeeBenefitsUrl(string userToken, string userId)
    {
        var correlationId = Guid.NewGuid().ToString();
        var endpoint =
            string.Format(EmployeeBenefitsUrlUri,
                CompanyFile.Licence.DataFileGuid);

        var logMessage =
            $"[CorrelationId: {correlationId}]; flare EmployeeBenefitsService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{endpoint}";
        
        return FlareOnboardingApiClient
            .Get<EmployeeBenefitsUrlResponse>(endpoint, userToken, userId, correlationId,
                logMessage);
    }

    public IEmployeeBenefitsEmployeeCheck GetEmployeeBenefitsEmployeeCheck(string userToken, string userId)
    {
        var correlationId = Guid.NewGuid().ToString();
        var endpoint =
            string.Format(EmployeeBenefitsEmployeeCheckUri,
                CompanyFile.Licence.DataFileGuid);

        var logMessage =
            $"[CorrelationId: {correlationId}]; flare EmployeeBenefitsService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{endpoint}";
        
        return FlareOnboardingApiClient
            .Get<EmployeeBenefitsEmployeeCheckResponse>(endpoint, userToken, userId, correlationId,
                logMessage);
    }
    
    public IEmployeeBenefitsBackfill EmployeeBenefitsBackfill(string userToken, string userId)
    {
        var correlationId = Guid.NewGuid().ToString();
        var endpoint =
            string.Format(EmployeeBenefitsBackfillUri,
                CompanyFile.Licence.DataFileGuid);

        var logMessage =
            $"[CorrelationId: {correlationId}]; flare EmployeeBenefitsService Action=Put; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{endpoint}";
        
        // The PUT carries an empty object as its body; the business is identified by the path.
        var requestBody = new object();
        
        // Put has no optional default, so null is passed explicitly to keep the same
        // null-on-failure result as the Get methods.
        return FlareOnboardingApiClient
            .Put<object, EmployeeBenefitsBackfillResponse>(endpoint, requestBody, userToken, userId, correlationId,
                logMessage, null);
    }
    
    public IEmployeeBenefitsTaskSummary GetEmployeeBenefitsTaskSummary(string userToken, string userId)
    {
        var correlationId = Guid.NewGuid().ToString();
        var endpoint =
            string.Format(EmployeeBenefitsTaskSummaryUri,
                CompanyFile.Licence.DataFileGuid);

        var logMessage =
            $"[CorrelationId: {correlationId}]; flare EmployeeBenefitsService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{endpoint}";
        
        return FlareOnboardingApiClient
            .Get<EmployeeBenefitsTaskSummaryResponse>(endpoint, userToken, userId, correlationId,
                logMessage);
    }
}
