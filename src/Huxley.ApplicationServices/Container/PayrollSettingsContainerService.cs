/*
 * When a company's default super fund changes, looks up the new fund's SuperProductId and posts
 * it, together with the company file's data file GUID, to the onboarding service through the Flare
 * client. NotifySuperFundUpdate decides whether to notify and resolves the fund.
 * CallFlareApiToNotifyUpdate builds the URL and payload and logs a failed response. One
 * correlation id ties together all log lines of a call.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Exceptions;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Flare.Common;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[EndpointContract(typeof(IPayrollSettingsContainerService))]
[RegisterProfiledType(typeof(IPayrollSettingsContainerService), ProductCode.Sage50UK, ComplianceRegion.Sage50UK)]
public class PayrollSettingsContainerService : ApplicationServiceBase, IPayrollSettingsContainerService
{
    #region private

    private readonly ILogger _logger;

    /// <summary>
    /// Built from the company file on first use through the property below, then cached for this
    /// instance.
    /// </summary>
    private IFlareOnboardingApiClient _flareOnboardingApiClient;

    private IFlareOnboardingApiClient FlareOnboardingApiClient =>
        _flareOnboardingApiClient ?? (_flareOnboardingApiClient = FlareServiceUtil.CreateFlareOnboardingApiClient(CompanyFile));

    #endregion

    #region public

    /// <summary>
    /// The {0} placeholder takes the company file's DataFileGuid, giving a relative path such as
    /// /benefit/businesses/{guid}/default-super-fund.
    /// </summary>
    public const string NotifySuperChangeUri = "/benefit/businesses/{0}/default-super-fund";

    #endregion
    public PayrollSettingsContainerService(ICompanyFile cf)
        : base(cf)
    {
        _logger = LogManager.GetCurrentClassLogger();
    }

    public void NotifySuperFundUpdate(IPayrollSettingsContainer container)
    {
        // when superannuation is not updated, no need to call CallFlareApiToNotifyUpdate。
        var correlationId = Guid.NewGuid().ToString();
        // This is a nullable comparison. Existing 3 and updated 3 sends nothing, while existing 3
        // with updated null, or null with 5, both send a notification.
        if (container.UpdatedSuperFund != container.ExistingSuperFund)
        {
            var superFundService = CompanyFile.Application.CreateService<ISuperannuationFundService>(CompanyFile);
            String superFundUsi = null;
            // A lookup error is caught and only logged. The notification below still goes out,
            // with superFundUsi left null.
            try
            {
                // A null updated fund skips the lookup, so the notification is sent with a null
                // SuperFundUsi.
                if (container.UpdatedSuperFund != null)
                {
                    var superFundItem = superFundService.GetItemById(container.UpdatedSuperFund.Value);
                    if (superFundItem != null) superFundUsi = superFundItem.SuperProductId;
                    else _logger.Information($"[CorrelationId: {correlationId}]; call PayrollSettings Container service, superFundItem is null when getting the superFundUsi");
                } else _logger.Information($"[CorrelationId: {correlationId}]; call PayrollSettings Container service, the UpdatedSuperFund is null");
            }
            catch (Exception ex)
            {
                _logger.Error($"[CorrelationId: {correlationId}]; call PayrollSettings Container service failed when getting the superFundUsi. Error: {ex.Message}");
            }
            CallFlareApiToNotifyUpdate(container, superFundUsi, correlationId);
        }
    }

    private void CallFlareApiToNotifyUpdate(IPayrollSettingsContainer container, string superFundUsi, string correlationId)
    {
        // Fallback passed to Post and also used when Post returns null, so a missing response
        // counts as a failure.
        var result = new NotifySuperFundUpdateResult { Success = false };
        var url = string.Format(NotifySuperChangeUri, CompanyFile.Licence.DataFileGuid);

        // Used only for logging: it is passed to Post and prefixed to the error line below.
        var requestInfo = $"[CorrelationId: {correlationId}]; flare {nameof(PayrollSettingsContainerService)} Action=Post; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{url}";
        //Object will be serialized, propery name CompanyFileUsi needs to be sustained.
        var updateParam = new
        {
            CompanyFileUsi = CompanyFile.Licence.DataFileGuid,
            SuperFundUsi = superFundUsi
        };

        NotifySuperFundUpdateResult apiReturn = FlareOnboardingApiClient.Post<object, NotifySuperFundUpdateResult>(url, updateParam,
            container.UserToken, container.UserId, correlationId, requestInfo, result);

        if (apiReturn == null)
        {
            apiReturn = result;
        }
        // A failed notification is logged but not thrown, so the caller of NotifySuperFundUpdate
        // gets no sign of it.
        if (!apiReturn.Success)
        {
            _logger.Error($"{requestInfo} call failed.");
        }
    }
}

/// <summary>
/// Response type requested from the Post call; only Success is read.
/// </summary>
public class NotifySuperFundUpdateResult : INotifySuperFundUpdateResult
{
    public bool Success { get; set; }
}
