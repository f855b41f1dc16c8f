/*
 * Sends employee self-onboarding requests to the Flare onboarding web API and reads back
 * onboarding state, PDFs, invite details and company settings. Every public call follows one path:
 * it fills a route template with the company file's data file GUID (and the employee id where
 * needed), makes a fresh correlation id and a log string, and passes these with a default result
 * object to the Get or Post of an API client that is created on first use and then reused. The
 * invitation methods first run the business rules that the constructor registers, and they throw
 * if any result has Error severity. SendInvitationV2 also creates an employee card locally before
 * it posts. The same rule list backs the public Validate overloads and GetValidationRules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.DataAccessLayer;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Core.Languages;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using IClientHttpService = VALNEVIK.Huxley.ApplicationServices.Flare.Common.IFlareOnboardingApiClient;
using ICheckPartnerResult = VALNEVIK.Huxley.API.ApplicationServices.Container.ICheckPartnerResult;
using VALNEVIK.Huxley.ApplicationServices.Flare.Common;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects.PayrollAU;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
    /// <summary>
    /// Represents the EmployeeSelfOnboarding container service.
    /// </summary>
    [RegisterProfiledType(typeof(IEmployeeSelfOnboardingContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(IEmployeeSelfOnboardingContainerService))]
    public class EmployeeSelfOnboardingContainerService: ApplicationServiceBase, IEmployeeSelfOnboardingContainerService {
        /// <summary>
        /// Set once in the constructor and used to log failed Post calls, with each entry prefixed
        /// by that call's callString so its correlation id can be found.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// These property-name strings do two jobs: each is the PropertyName a rule is registered
        /// under, and the shared test methods compare e.Rule.PropertyName with them to pick which
        /// field to check. A caller validating a single property must pass exactly one of these
        /// spellings.
        /// </summary>
        private const string PROPERTY_FIRST_NAME = "FirstName";
        private const string PROPERTY_FAMILY_NAME = "FamilyName";
        private const string PROPERTY_EMAIL_ADDRESS = "EmailAddress";
        private const string PROPERTY_MOBILE_PHONE = "MobilePhone";
        private const string PROPERTY_USER_TOKEN = "UserToken";
        private const string PROPERTY_USER_ID = "UserId";
        /// <summary>
        /// Matches any single character that is not an ASCII letter, hyphen, space or apostrophe,
        /// so a match means the name is invalid. For example, "O'Brien-Smith" has no match and
        /// passes, while "Anne2" matches on '2' and "José" matches on 'é', so both fail.
        /// </summary>
        private const string REGEX_INVALID_USERNAME_FORMAT = @"[^a-zA-Z\- ']";
        /// <summary>
        /// Message passed with the exception ValidEntityType throws when an entity is not an
        /// IEmployeeSelfOnboardingContainer.
        /// </summary>
        private const string LOG_ERROR_MESSAGE_INVALID_TYPE = "Type is not IEmployeeSelfOnboardingContainer";

        // Flare Onboarding API v1 routes (legacy)
        public const string INVITE_REQUEST_URI = "/businesses/{0}/invite-request";
        /// <summary>
        /// Each route template is filled with string.Format: {0} takes
        /// CompanyFile.Licence.DataFileGuid and {1}, where present, takes container.EmployeeId. The
        /// result is a relative URL that the client resolves and that callString appends to the
        /// configured service URL.
        /// </summary>
        public const string REVIEW_AND_INVITE_REQUEST_URI = "/businesses/{0}/review-invite-request";
        /// <summary>
        /// For employee id 42 this becomes "/businesses/&lt;data file
        /// guid&gt;/employees/42/onboarded".
        /// </summary>
        public const string ONBOARDED_CHECK_URI = "/businesses/{0}/employees/{1}/onboarded";
        public const string SNAPSHOT_PDF_URI = "/businesses/{0}/employees/{1}/snapshot-pdf";
        public const string SUPER_FORM_PDF_URI = "/businesses/{0}/employees/{1}/super-form";
        public const string INVITE_STATUS_URI = "/businesses/{0}/employees/{1}/invite-status";
        public const string EMPLOYEE_INVITE_URI = "/businesses/{0}/employees/{1}/invite";
        /// <summary>
        /// Has no employee segment; the invite to cancel is identified by the profileId and
        /// instanceId sent in the body.
        /// </summary>
        public const string CANCEL_INVITE_URI = "/businesses/{0}/cancel-invite";
        public const string ONBOARDING_BENEFITS_STATUS_CHECK_URI = "/businesses/{0}/benefit/status";
        /// <summary>
        /// Shared by RetrieveFairWorkInformationStatementSetting (Get) and
        /// SaveFairWorkInformationStatementSetting (Post); only the HTTP verb differs.
        /// </summary>
        public const string FWIS_Setting_URI = "/businesses/{0}/fwisoptin";
        // Flare Onboarding API v2 routes
        public const string EMPLOYEE_INVITES_V2_URI = "/businesses/{0}/employee-invites";
        /// <summary>
        /// Targeted by ReviewAndSendInvitationV2, whose body is built by BuildErcV2RequestBody.
        /// </summary>
        public const string EMPLOYEE_REVIEW_INVITE_V2_URI = "/businesses/{0}/employee-review-invite";
        public const string CHECK_PARTNER_URI = "/businesses/{0}/partner-status";

        /// <summary>
        /// Filled once by AddBusinessRules from the constructor, so each instance has its own list.
        /// Rules run in insertion order, and this whole list is used whenever a validation call
        /// passes an empty property name.
        /// </summary>
        private readonly IList<IBusinessRule> _rules = new List<IBusinessRule>();
        /// <summary>
        /// Flare Onboarding service api client
        /// </summary>
        private IClientHttpService _flareOnboardingApiClient;

        /// <summary>
        /// Lazy initiate Flare Client that call eFlare Onboarding service
        /// </summary>
        private IClientHttpService FlareOnboardingApiClient {
            // The client is built from CompanyFile on the first access and then cached, so every
            // Flare call made through one service instance shares a single client.
            get => _flareOnboardingApiClient ?? (_flareOnboardingApiClient = FlareServiceUtil.CreateFlareOnboardingApiClient(CompanyFile));
        }

        /// <summary>
        /// Payroll settings cache used by DefaultSuperannuationFundId.
        /// </summary>
        private IPayrollSettings _payrollSettings;
        /// <summary>
        /// Gets default super annuation fund id from company file
        /// </summary>
        public string DefaultSuperannuationFundId {
            get {
                // Settings are loaded only while the cache is null. If GetPayrollSettings returns
                // null, the cache stays null and the load is tried again on the next read.
                if (_payrollSettings == null) {
                    var payrollSettingsService = CompanyFile.Application.CreateService<IPayrollSettingsService>(CompanyFile);
                    _payrollSettings = payrollSettingsService.GetPayrollSettings();
                }

                // Returns null when there are no settings or no default fund id. Otherwise it
                // looks up the fund by id on every read (this lookup is not cached) and returns
                // its SuperProductId, which is also null when the fund is not found. Both v2
                // request bodies send this value as superannuationFundId.
                return _payrollSettings?.DefaultSuperannuationFundId != null
                    ? CompanyFile.Application.CreateService<ISuperannuationFundService>(CompanyFile).GetItemById(_payrollSettings.DefaultSuperannuationFundId.Value)?.SuperProductId
                    : null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmployeeSelfOnboardingContainerService" /> class.
        /// </summary>
        /// <param name="cf">companyfile</param>
        public EmployeeSelfOnboardingContainerService(ICompanyFile cf)
            : base(cf) {
            // The logger must exist before any call, because the invitation and save methods log
            // failures through it.
            _logger = LogManager.GetCurrentClassLogger();
            // Rules are registered here, so validation works as soon as the instance is
            // constructed.
            AddBusinessRules();
        }

        /// <summary>
        /// Send employee invitation and review details with eFlare onboarding
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IEmployeeFlareOnboardingContainerResult ReviewAndSendInvitation(IEmployeeDetailReviewAndSendInvitationContainer container) {
            // validation
            var validationErrors = GetValidationResults(container).Where(v => v.Severity == Severity.Error);
            // Only Error-severity results block the call; results of other severities are dropped
            // and the invitation goes ahead.
            if (validationErrors.Any()) {
                throw new HuxleyValidationException(validationErrors);
            }

            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // define return type
            var defaultResult = new EmployeeSelfOnboardingContainerResult() {
                Success = false,
                Errors = new List<string>(),
                ErrorDisplayMessages = new List<string>()
            };

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(REVIEW_AND_INVITE_REQUEST_URI, CompanyFile.Licence.DataFileGuid);
            // Used only for log text: it puts the correlation id and the full URL in front of any
            // failure message so one request can be traced.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Post; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // The v1 body carries employee, super and bank details but no company details.
            var postData = BuildErcRequestBody(container);
            // The user token and user id from the container go with the request; defaultResult is
            // handed to the client along with them.
            var result = FlareOnboardingApiClient.Post(relativeUrl, postData, container.UserToken, container.UserId, correlationId, callString, defaultResult);
            // A failed call is logged only when the result carries a non-empty Errors list.
            // Whatever comes back, including null, is returned to the caller unchanged.
            if (result == null || result.Success != true) {
                if (result?.Errors != null && result?.Errors?.Count > 0) {
                    _logger.Error($" {callString} call failed with Errors={string.Join(Environment.NewLine, result.Errors)}");
                }
            }

            return result;
        }

        /// <summary>
        /// Build ERC v1 request body
        /// </summary>
        /// <param name="container"></param>
        public object BuildErcRequestBody(IEmployeeDetailReviewAndSendInvitationContainer container) {
            // BankAccounts is enumerated directly, so it must not be null. An empty list sends an
            // empty bankAccounts array.
            var banklist = new List<object>();
            foreach (var item in container.BankAccounts) {
                // Each account becomes one entry. The AU account number goes in accountNumber,
                // BankNumber goes in bsb, and the allocation type is sent as its enum name.
                banklist.Add(new {
                    allocationIndex = item.AllocationIndex,
                    accountNumber = item.AccountNumberAU,
                    bsb = item.BankNumber,
                    accountName = item.AccountName,
                    allocationAmount = item.AllocationAmount,
                    allocationType = item.AllocationType.ToString()
                });
            }

            // Field mapping worth knowing: FamilyName is sent as lastName, MobilePhone as
            // mobileNumber, EmploymentBasis as paymentFrequency and AddressLine as address. Enums
            // are sent as their ToString names, and nullable ones (category, super type,
            // EmployeeUID) become null when unset.
            var result = new {
                employeeId = container.EmployeeId,
                firstName = container.FirstName,
                lastName = container.FamilyName,
                gender = container.Gender.ToString(),
                emailAddress = container.EmailAddress,
                mobileNumber = container.MobilePhone,
                isBenefitEnabled = container.IsBenefitEnabled,
                paymentFrequency = container.EmploymentBasis,
                employmentCategory = container.EmploymentCategory?.ToString() ?? null,
                dob = container.DateOfBirth,
                address = container.AddressLine,
                city = container.City,
                state = container.State,
                postcode = container.PostCode,
                country = container.Country,
                superannuationType = container.SuperannuationType?.ToString(),
                employerMembershipNumber = container.EmployerMembershipNumber,
                superProductId = container.SuperProductId,
                superProductAbn = container.SuperProductAbn,
                superProductName = container.SuperProductName,
                electronicServiceAddress = container.ElectronicServiceAddress,
                superBankNumber = container.SuperBankNumber,
                superAccountNumber = container.SuperAccountNumber,
                isTfnValid = container.IsTfnValid,
                paymentMethod = container.PaymentMethod.ToString(),
                bankAccounts = banklist,
                journeyType = new {
                    type = container.Type.ToString(),
                    category = container.Category.ToString()
                },
                employeeUid = container.EmployeeUID != null ? container.EmployeeUID.ToString() : null
            };
            // Returns an anonymous object; BuildErcV2RequestBody builds the same fields and adds
            // company and initiator details.
            return result;
        }

        /// <summary>
        /// Check if employee has completed onboarding with eFlare Onboarding
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IEmployeeSelfOnboardingCheckOnboardedContainerResult CheckOnboarded(IEmployeeSelfOnboardedContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // relative url
            var relativeUrl = string.Format(ONBOARDED_CHECK_URI, CompanyFile.Licence.DataFileGuid, container.EmployeeId);
            // define the call string which is used for logging the complete route.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            EmployeeSelfOnboardingCheckOnboardedContainerResult defaultResult = new EmployeeSelfOnboardingCheckOnboardedContainerResult() {
                FlareOnboarded = false,
                SnapshotCreated = false
            };

            // A read-only call: no business rules run here. The default result starts with
            // FlareOnboarded and SnapshotCreated both false.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId,
                    correlationId, callString, defaultResult);
        }

        /// <summary>
        /// Retrieve employee onboarding snapshot PDF
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IEmployeeSelfOnboardingSnapshotPdfContainerResult RetrieveEmployeeSnapshotPdf(IEmployeeSelfOnboardedContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // relative route
            var relativeUrl = string.Format(SNAPSHOT_PDF_URI, CompanyFile.Licence.DataFileGuid, container.EmployeeId);
            // define the call string which is used for logging the complete route.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get;Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            EmployeeSelfOnboardingSnapshotPdfContainerResult defaultResult = new EmployeeSelfOnboardingSnapshotPdfContainerResult() {
                SnapshotPdfBase64 = ""
            };

            // Fetches the onboarding snapshot for one employee; the default result's
            // SnapshotPdfBase64 starts as an empty string.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }
        /// <summary>
        /// Retrieve employee Super Form PDF
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IEmployeeSelfOnboardingSuperFormPdfContainerResult RetrieveEmployeeSuperFormPdf(IEmployeeSelfOnboardedContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // relative url
            var relativeUrl = string.Format(SUPER_FORM_PDF_URI, CompanyFile.Licence.DataFileGuid, container.EmployeeId);
            // define the call string which is used for logging the complete route.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get; Url= {CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            EmployeeSelfOnboardingSuperFormPdfContainerResult defaultResult = new EmployeeSelfOnboardingSuperFormPdfContainerResult() {
                SuperFormBase64 = ""
            };

            // Same pattern as the snapshot call, with a different route; the default result's
            // SuperFormBase64 starts empty.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }

        /// <summary>
        /// Retrieve invite status from flare onboarding
        /// </summary>
        public IOnboardingInviteStatusContainerResult RetrieveOnboardingInviteStatus(IEmployeeSelfOnboardedContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // relative url
            var relativeUrl = string.Format(INVITE_STATUS_URI, CompanyFile.Licence.DataFileGuid, container.EmployeeId);
            // define the call string which is used for logging the complete route.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get;Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            var defaultResult = new OnboardingInviteStatusContainerResult {
                InviteStatusType = FlareOnboardingInvitationFlowType.Legacy,
                InviteStatus = FlareOnboardingInviteStatus.User_Invited,
                Success = false
            };

            // The default result describes a Legacy flow with status User_Invited and Success
            // false.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }

        /// <summary>
        /// Retrieve invite link/code from flare onboarding
        /// </summary>
        public IOnboardingEmployeeInviteContainerResult RetrieveOnboardingInvite(IEmployeeSelfOnboardedContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // relative url
            var relativeUrl = string.Format(EMPLOYEE_INVITE_URI, CompanyFile.Licence.DataFileGuid, container.EmployeeId);
            // define the call string which is used for logging the complete route.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get;Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            OnboardingEmployeeInviteContainerResult defaultResult = new OnboardingEmployeeInviteContainerResult() {
                ProfileId = "",
                InstanceId = 0
            };

            // The default result has an empty ProfileId and an InstanceId of 0; CancelInvite later
            // sends this same pair of fields.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }

        /// <summary>
        /// Cancel employee invite with eFlare Onboarding
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IEmployeeSelfOnboardingCancelInviteResult CancelInvite(IEmployeeSelfOnboardedInviteContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // relative url
            var relativeUrl = string.Format(CANCEL_INVITE_URI, CompanyFile.Licence.DataFileGuid);
            // define the call string which is used for logging the complete route.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Put; Url=" +
                $"{CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            EmployeeSelfOnboardingCancelInviteContainerResult defaultResult = new EmployeeSelfOnboardingCancelInviteContainerResult() {
                Success = false
            };

            // The invite to cancel is identified only by these two values from the container.
            var putData = new { profileId = container.ProfileId, instanceId = container.InstanceId };
            // Goes through the client's Post with the anonymous body; no validation runs and
            // nothing is logged here.
            return FlareOnboardingApiClient.Post(relativeUrl, putData, container.UserToken, container.UserId, correlationId, callString,
                defaultResult);
        }

        /// <summary>
        /// Retrieve benefits signup status of employee with eFlare Onboarding
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IOnboardingBenefitsStatusResult RetrieveBenefitsSignedUpStatus(IEmployeeBenefitContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(ONBOARDING_BENEFITS_STATUS_CHECK_URI, CompanyFile.Licence.DataFileGuid);
            // Only the data file GUID is in the route, so the container supplies just the
            // credentials.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            OnboardingBenefitsStatusResult defaultResult = new OnboardingBenefitsStatusResult() {
                Success = false
            };

            // The default result starts with Success false.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }

        /// <summary>
        /// Retrieve company payload Onboarding settings
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IFairWorkInformationStatementSettingResult RetrieveFairWorkInformationStatementSetting(IFairWorkInfoStatementSettingContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(FWIS_Setting_URI, CompanyFile.Licence.DataFileGuid);
            // Reads the Fair Work Information Statement opt-in and the invite-only onboarding flag
            // for the company.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            FairWorkInformationStatementSettingResult defaultResult = new FairWorkInformationStatementSettingResult() {
                Success = false,
                IsFwisOptedIn = true,
                IsInviteOnlyOnboardingEnabled = true
            };

            // The default result starts with both flags true and Success false.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }

        /// <summary>
        /// Update company payroll Onboarding settings
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IFairWorkInformationStatementSettingResult SaveFairWorkInformationStatementSetting(IFairWorkInfoStatementSettingContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(FWIS_Setting_URI, CompanyFile.Licence.DataFileGuid);
            // Writes to the same route the Retrieve method reads from.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Post;Url=   {CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            FairWorkInformationStatementSettingResult defaultResult = new FairWorkInformationStatementSettingResult() {
                Success = false
            };

            // Unlike the other bodies, these members are PascalCase.
            var putData = new {
                IsFwisOptedIn = container.IsFwisOptedIn,
                IsInviteOnlyOnboardingEnabled = container.IsInviteOnlyOnboardingEnabled
            };
            // Posts the two flags with the container's credentials.
            var result =  FlareOnboardingApiClient.Post(relativeUrl, putData, container.UserToken, container.UserId, 
                correlationId, callString, defaultResult);
            // Logs only when a result came back and its Success is false; a null result is
            // returned without a log entry.
            if (result != null && result.Success == false) {
                _logger.Error(callString + " call failed.");
            }

            return result;
        }

        /// <summary>
        /// Check if the company is an Integrated partner
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public ICheckPartnerResult CheckPartner(IFairWorkInfoStatementSettingContainer container) {
            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(CHECK_PARTNER_URI, CompanyFile.Licence.DataFileGuid);
            // Asks the service for the company's partner status.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService Action=Get; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // define return type
            CheckPartnerResult defaultResult = new CheckPartnerResult() {
                IsPartner = true
            };

            // The default result starts with IsPartner true.
            return FlareOnboardingApiClient.Get(relativeUrl, container.UserToken, container.UserId, correlationId, callString, defaultResult);
        }

        #region Flare Onboarding API v2 Methods

        /// <summary>
        /// Send employee invitation with eFlare Onboarding API v2 (simplified POST body)
        /// </summary>
        public IEmployeeFlareOnboardingContainerResult SendInvitationV2(IEmployeeSelfOnboardingContainer container) {
            // validation
            var validationErrors = GetValidationResults(container).Where(v => v.Severity == Severity.Error);
            // Validation runs before any card is created, so input that fails the rules never
            // creates an employee.
            if (validationErrors.Any()) {
                throw new HuxleyValidationException(validationErrors);
            }

            // Employee save logic
            var (isSaveEmployeeSuccess, employeeId, employeeUid, saveEmployeeResult) = SaveEmployee(container);
            // If creating the card failed, its error result goes back to the caller and Flare is
            // never contacted.
            if (!isSaveEmployeeSuccess) {
                return saveEmployeeResult;
            }

            // The correlation id is only created once the employee exists, so it covers just the
            // Flare call.
            var correlationId = Guid.NewGuid().ToString();
            // define the default return type
            var defaultResult = new EmployeeSelfOnboardingContainerResult() {
                Success = false,
                Errors = new List<string>(),
                ErrorDisplayMessages = new List<string>()
            };

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(EMPLOYEE_INVITES_V2_URI, CompanyFile.Licence.DataFileGuid);
            // The log string marks this as a V2 call, which separates its entries from v1 logs.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService V2 Action=Post; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // build the POST data
            var postData = BuildEmployeeInviteV2PostData(container, employeeId, employeeUid);
            // Post fills this below.
            EmployeeSelfOnboardingContainerResult result = null;

            // Send employee invitation with POST method.
            result = FlareOnboardingApiClient.Post(relativeUrl, postData, container.UserToken, container.UserId,
                correlationId, callString, defaultResult);

            // The new card id is written onto any non-null result, even a failed one. The card
            // created above is not removed here if the invite fails, so the caller still learns
            // its id.
            if (result != null) {
                result.EmployeeId = employeeId;
                if (result.Success != true) {
                    // Errors are logged only when the failure result carries at least one message.
                    if (result.Errors?.Count > 0) {
                        _logger.Error($"{callString} call failed with Errors={string.Join(Environment.NewLine, result.Errors)}");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Build ERC v2 request body
        /// </summary>
        public object BuildErcV2RequestBody(IEmployeeDetailReviewAndSendInvitationContainer container) {
            // Same per-account mapping as the v1 builder, with the same requirement that
            // BankAccounts is not null.
            var banklist = new List<object>();
            foreach (var item in container.BankAccounts) {
                banklist.Add(new {
                    allocationIndex = item.AllocationIndex,
                    accountNumber = item.AccountNumberAU,
                    bsb = item.BankNumber,
                    accountName = item.AccountName,
                    allocationAmount = item.AllocationAmount,
                    allocationType = item.AllocationType.ToString()
                });
            }

            // Has every v1 field, plus companyDetail from the company file, initiatorEmailAddress
            // from UserEmail, and blobFileKey set to the container's UserId. CompanyName is
            // trimmed, so the company file must have a non-null name.
            var result = new {
                employeeId = container.EmployeeId,
                firstName = container.FirstName,
                lastName = container.FamilyName,
                gender = container.Gender.ToString(),
                emailAddress = container.EmailAddress,
                mobileNumber = container.MobilePhone,
                isBenefitEnabled = container.IsBenefitEnabled,
                paymentFrequency = container.EmploymentBasis,
                employmentCategory = container.EmploymentCategory?.ToString() ?? null,
                dob = container.DateOfBirth,
                address = container.AddressLine,
                city = container.City,
                state = container.State,
                postcode = container.PostCode,
                country = container.Country,
                superannuationType = container.SuperannuationType?.ToString(),
                employerMembershipNumber = container.EmployerMembershipNumber,
                superProductId = container.SuperProductId,
                superProductAbn = container.SuperProductAbn,
                superProductName = container.SuperProductName,
                electronicServiceAddress = container.ElectronicServiceAddress,
                superBankNumber = container.SuperBankNumber,
                superAccountNumber = container.SuperAccountNumber,
                isTfnValid = container.IsTfnValid,
                paymentMethod = container.PaymentMethod.ToString(),
                bankAccounts = banklist,
                journeyType = new {
                    type = container.Type.ToString(),
                    category = container.Category.ToString()
                },
                employeeUid = container.EmployeeUID != null ? container.EmployeeUID.ToString() : null,
                companyDetail = new {
                    name = CompanyFile.Company.CompanyName.Trim(),
                    website = CompanyFile.Company.Website,
                    primaryAdminDetail = new
                    {
                        email = CompanyFile.Company.Email,
                        phoneNumber = CompanyFile.Company.PhoneNumber,
                        address = CompanyFile.Company.Address
                    },
                    superannuationFundId = DefaultSuperannuationFundId
                },
                initiatorEmailAddress = container.UserEmail,
                blobFileKey = container.UserId
            };
            // Returned as an object for the client to post.
            return result;
        }

        /// <summary>
        /// Review and send employee invitation with eFlare Onboarding API V2.
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public IEmployeeFlareOnboardingContainerResult ReviewAndSendInvitationV2(IEmployeeDetailReviewAndSendInvitationContainer container) {
            // validation
            var validationErrors = GetValidationResults(container).Where(v => v.Severity == Severity.Error);
            // The same rule set as the other invitation methods; unlike SendInvitationV2, this
            // method creates no employee card.
            if (validationErrors.Any()) {
                throw new HuxleyValidationException(validationErrors);
            }

            // unique id to identify the log from other api calls
            var correlationId = Guid.NewGuid().ToString();
            // define return type
            var defaultResult = new EmployeeSelfOnboardingContainerResult() {
                Success = false,
                Errors = new List<string>(),
                ErrorDisplayMessages = new List<string>()
            };

            // define the call string which is used for logging the complete route.
            var relativeUrl = string.Format(EMPLOYEE_REVIEW_INVITE_V2_URI, CompanyFile.Licence.DataFileGuid);
            // The V2 tag in the log string separates these entries from those of the v1 review
            // call.
            var callString = $"[CorrelationId: {correlationId}]; flare EmployeeSelfOnboardingContainerService V2 Action=Post; Url={CompanyFile.Application.ConfigurationSettings.FlareOnboardingServiceUrl}/{relativeUrl}";

            // Builds the v2 body; reading DefaultSuperannuationFundId here may load payroll
            // settings and look up the fund.
            var postData = BuildErcV2RequestBody(container);
            var result = FlareOnboardingApiClient.Post(relativeUrl, postData, container.UserToken, container.UserId, correlationId, callString, defaultResult);
            // Same failure handling as v1: errors are logged only when present, and the result
            // goes back unchanged.
            if (result == null || result.Success != true) {
                if (result?.Errors != null && result?.Errors?.Count > 0) {
                    _logger.Error($"{callString} call failed with Errors={string.Join(Environment.NewLine, result.Errors)}");
                }
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns (success, employeeId, employeeUid, errorResult). On success the last item is
        /// null. On failure the id is 0, the uid is null and errorResult holds the message, so
        /// callers must check the first item before using the others.
        /// </summary>
        private (bool, int, string, EmployeeSelfOnboardingContainerResult) SaveEmployee(IEmployeeSelfOnboardingContainer container) {
            var service = CompanyFile.Application.CreateService<ICardContainerService>(CompanyFile);
            // Starts from a fresh employee container of the card type; nothing is stored until
            // ProcessContainer runs.
            var objContainer = service.GetCompositeObjectNewContainerByType(null, CardType.Employee).ObjectContainer;

            // The first name goes in Name2 and the family name in Name.
            objContainer.Card.Name2 = container.FirstName;
            objContainer.Card.Name = container.FamilyName;
            objContainer.Card.IsIndividual = true;
            var addr = new AddressVO { Email = container.EmailAddress, Phone01 = container.MobilePhone };
            // The email and mobile phone are stored on the main address of the card.
            objContainer.Card.Addresses.Add((int)AddressType.AddressMain, addr);
            // When the container has no payroll details, the employment basis, category and
            // payslip email are all skipped.
            if (objContainer.EmployeePayrollDetails != null) {
                // Enum.TryParse without ignoreCase matches names case-sensitively. A value that
                // does not parse leaves the existing basis unchanged and does not fail the save.
                if (!string.IsNullOrEmpty(container.EmploymentBasis) && Enum.TryParse(container.EmploymentBasis, out StpEmploymentBasis empBasis)) {
                    objContainer.EmployeePayrollDetails.StpEmploymentBasis = empBasis;
                }

                if (container.EmploymentCategory.HasValue) {
                    objContainer.EmployeePayrollDetails.EmploymentCategory = container.EmploymentCategory.Value;
                }
                // Payslips go to the same email that receives the invitation.
                objContainer.EmployeePayrollDetails.PaySlipEmail = container.EmailAddress;
            }
            int employeeId;
            string employeeUid;
            try {
                // Saves the card. Any exception is turned into a failure result below instead of
                // escaping to the caller.
                service.ProcessContainer(objContainer);
                employeeId = objContainer.Card.Id;
                employeeUid = objContainer.Card.UID?.ToString();
            } catch (Exception ex) {
                // The exception message is used both for logging and for display.
                var errorResult = new EmployeeSelfOnboardingContainerResult() {
                    Success = false,
                    Errors = new List<string>() { ex.Message },
                    ErrorDisplayMessages = new List<string>() { ex.Message }
                };
                return (false, 0, null, errorResult);
            }

            // A non-positive id after saving counts as failure even when no exception was thrown.
            if (employeeId <= 0) {
                var failedResult = new EmployeeSelfOnboardingContainerResult() {
                    Success = false,
                    Errors = new List<string>() { "Failed to create employee card." },
                    ErrorDisplayMessages = new List<string>() { "Failed to create employee card." }
                };
                return (false, 0, null, failedResult);
            }

            // On success only, the id and uid (the uid may be null) go on to the POST body.
            return (true, employeeId, employeeUid, null);
        }

        /// <summary>
        /// Build ERC v2 POST data for simplified API
        /// </summary>
        private object BuildEmployeeInviteV2PostData(IEmployeeSelfOnboardingContainer container, int employeeId, string employeeUid) {
            // The company name fills three fields: the company name, and the primary admin's name
            // and business name. userDetail carries the id and guid of the card just saved, and
            // paramsDetail.Task carries the initiating user's email.
            return new {
                companyDetail = new {
                    name = CompanyFile.Company.CompanyName.Trim(),
                    website = CompanyFile.Company.Website,
                    primaryAdminDetail = new {
                        name = CompanyFile.Company.CompanyName.Trim(),
                        businessName = CompanyFile.Company.CompanyName.Trim(),
                        email = CompanyFile.Company.Email,
                        phoneNumber = CompanyFile.Company.PhoneNumber
                    },
                    superannuationFundId = DefaultSuperannuationFundId
                },
                userDetail = new {
                    id = employeeId,
                    guid = employeeUid,
                    firstName = container.FirstName,
                    lastName = container.FamilyName,
                    emailAddress = container.EmailAddress,
                    mobileNumber = container.MobilePhone,
                    paymentFrequency = container.EmploymentBasis,
                    employmentCategory = container.EmploymentCategory?.ToString(),
                    isBenefitEnabled = container.IsBenefitEnabled
                },
                paramsDetail = new {
                    Task = container.UserEmail
                }
            };
        }
        #endregion

        #region Private business validation

        private void AddBusinessRules() {
            // Registers 12 rules, all with Error severity. First and family name each get
            // required, max-length and format rules that share test methods, email gets required,
            // format and max-length rules, and user id, user token and mobile get one rule each.
            // Each rule is checked on its own, so one field can report several failures.
            _rules.AddRange(new List<IBusinessRule> {
                 new BusinessRule(TestUserIdExists, Severity.Error, PROPERTY_USER_ID, Rs.EmployeeSelfOnboarding_UserId_Required),
                 new BusinessRule(TestUserTokenExists, Severity.Error, PROPERTY_USER_TOKEN, Rs.EmployeeSelfOnboarding_UserToken_Required),
                 new BusinessRule(TestUserNameExist, Severity.Error, PROPERTY_FIRST_NAME, Rs.EmployeeSelfOnboarding_FirstName_Required),
                 new BusinessRule(TestUserNameExist, Severity.Error, PROPERTY_FAMILY_NAME, Rs.EmployeeSelfOnboarding_LastName_Required),
                 new BusinessRule(TestUserNameMaxLengthFormat, Severity.Error, PROPERTY_FIRST_NAME, Rs.EmployeeSelfOnboarding_FirstName_MaxLength),
                 new BusinessRule(TestUserNameMaxLengthFormat, Severity.Error, PROPERTY_FAMILY_NAME, Rs.EmployeeSelfOnboarding_LastName_MaxLength),
                 new BusinessRule(TestUserNameFormat, Severity.Error, PROPERTY_FIRST_NAME, Rs.EmployeeSelfOnboarding_FirstName_FormatInvalid),
                 new BusinessRule(TestUserNameFormat, Severity.Error, PROPERTY_FAMILY_NAME, Rs.EmployeeSelfOnboarding_LastName_FormatInvalid),
                 new BusinessRule(TestEmailAddressExists, Severity.Error, PROPERTY_EMAIL_ADDRESS, Rs.EmployeeSelfOnboarding_Email_Required),
                 new BusinessRule(TestEmailAddressFormatValid, Severity.Error, PROPERTY_EMAIL_ADDRESS, Rs.EmployeeSelfOnboarding_Email_FormatInvalid),
                 new BusinessRule(TestEmailAddressMaxLength, Severity.Error, PROPERTY_EMAIL_ADDRESS, Rs.EmployeeSelfOnboarding_EmailAddress_MaxLength),
                 new BusinessRule(TestMobilePhoneFormatValid, Severity.Error, PROPERTY_MOBILE_PHONE, Rs.EmployeeSelfOnboarding_MobilePhone_FormatInvalid)
               });
        }

        /// <summary>
        /// Fails above 60 characters: a 61-character address fails and a 60-character one passes. A
        /// null address gives a null length, so the comparison is false and the rule passes,
        /// leaving the required rule to report it.
        /// </summary>
        private bool TestEmailAddressMaxLength(object target, BusinessRuleArgs e) {
            if (((IEmployeeSelfOnboardingContainer)target).EmailAddress?.Length > 60) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingEmailAddressMaxLength;
                return false;
            }

            return true;
        }

        private bool TestEmailAddressFormatValid(object target, BusinessRuleArgs e) {
            // Delimiters are cleaned up before the check. The helper returns a message for an
            // invalid address, so any non-empty return fails the rule.
            if (!string.IsNullOrEmpty(EmailUtility.GetEmailAddressValidationResult(EmailUtility.CleanUpEmailAddressDelimeter(((IEmployeeSelfOnboardingContainer)target).EmailAddress)))) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingEmailAddressFormatInvalid;
                return false;
            }

            return true;
        }

        private bool TestEmailAddressExists(object target, BusinessRuleArgs e) {
            // Only null or "" fail; a whitespace-only address passes this rule.
            if (string.IsNullOrEmpty(((IEmployeeSelfOnboardingContainer)target).EmailAddress)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingEmailAddressNull;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serves both name rules: e.Rule.PropertyName decides whether FirstName or FamilyName is
        /// checked. Unlike the email check, whitespace-only names fail.
        /// </summary>
        private bool TestUserNameExist(object target, BusinessRuleArgs e) {
            IEmployeeSelfOnboardingContainer container = (IEmployeeSelfOnboardingContainer)target;
            if (PROPERTY_FIRST_NAME.Equals(e.Rule.PropertyName) && string.IsNullOrWhiteSpace(container.FirstName)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingFirstNameRequired;
                return false;
            } else if (PROPERTY_FAMILY_NAME.Equals(e.Rule.PropertyName) && string.IsNullOrWhiteSpace(container.FamilyName)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingLastNameRequired;
                return false;
            }

            return true;
        }

        private bool TestUserNameFormat(object target, BusinessRuleArgs e) {
            IEmployeeSelfOnboardingContainer container = (IEmployeeSelfOnboardingContainer)target;
            // A null name is treated as empty, so the regex has nothing to match and the rule
            // passes; an empty name is reported by the required rule instead.
            if (PROPERTY_FIRST_NAME.Equals(e.Rule.PropertyName) && Regex.IsMatch(container.FirstName ?? string.Empty, REGEX_INVALID_USERNAME_FORMAT)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingFirstNameFormatInvalid;
                return false;
            } else if (PROPERTY_FAMILY_NAME.Equals(e.Rule.PropertyName) && Regex.IsMatch(container.FamilyName ?? string.Empty, REGEX_INVALID_USERNAME_FORMAT)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingLastNameFormatInvalid;
                return false;
            }

            return true;
        }

        private bool TestUserTokenExists(object target, BusinessRuleArgs e) {
            // The token must be present, because every Flare call sends it.
            if (string.IsNullOrEmpty(((IEmployeeSelfOnboardingContainer)target).UserToken)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingUserTokenRequired;
                return false;
            }

            return true;
        }

        private bool TestUserIdExists(object target, BusinessRuleArgs e) {
            // The user id is required; the v2 review body also uses it as blobFileKey.
            if (string.IsNullOrEmpty(((IEmployeeSelfOnboardingContainer)target).UserId)) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingUserIdRequired;
                return false;
            }

            return true;
        }

        private bool TestUserNameMaxLengthFormat(object target, BusinessRuleArgs e) {
            IEmployeeSelfOnboardingContainer container = (IEmployeeSelfOnboardingContainer)target;
            // The limits are 20 characters for first names and 30 for family names. A 21-character
            // first name fails, a 30-character family name passes, and null names pass.
            if (PROPERTY_FIRST_NAME.Equals(e.Rule.PropertyName) && container.FirstName?.Length > 20) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingFirstNameMaxLength;
                return false;
            } else if (PROPERTY_FAMILY_NAME.Equals(e.Rule.PropertyName) && container.FamilyName?.Length > 30) {
                e.Result.Code = ValidationCodes.EmployeeSelfOnboardingLastNameMaxLength;
                return false;
            }

            return true;
        }

        private bool TestMobilePhoneFormatValid(object target, BusinessRuleArgs e) {
            IEmployeeSelfOnboardingContainer onboardingContainer = (IEmployeeSelfOnboardingContainer)target;
            // A mobile number is optional; null or empty passes.
            if (string.IsNullOrEmpty(onboardingContainer.MobilePhone)) {
                return true;
            } else {
                // Leading and trailing spaces are trimmed first; inner spaces are only allowed
                // where the pattern permits them.
                string userPhone = onboardingContainer.MobilePhone.Trim();
                // The first form is an optional 0, then 4, then 8 more digits, with an optional
                // single space after the third and sixth digits. The second form is +61 followed
                // by 9 digits with the same optional spaces. For example, "0412 345 678",
                // "412345678" and "+61 412 345 678" pass, while "0412-345-678" and "0212345678"
                // fail.
                Regex rgx = new Regex(@"^0?4\d{2}\s?\d{3}\s?\d{3}$|^\+61\s?\d{3}\s?\d{3}\s?\d{3}$");
                bool isValid = rgx.IsMatch(userPhone);
                if (!isValid) {
                    // The error code is set only on failure; the method returns the match result
                    // either way.
                    e.Result.Code = ValidationCodes.EmployeeSelfOnboardingMobilePhoneFormatInvalid;
                }

                return isValid;
            }
        }


        #endregion

        #region validation

        /// <summary>
        ///  Test if input data fail required validations
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        private IEnumerable<IValidationResult> GetValidationResults(IEmployeeSelfOnboardingContainer container) {
            // Passing an empty property name runs every rule. Because the argument is already
            // typed as the container, this picks the private overload and skips ValidEntityType's
            // null and type checks.
            return Validate(container, string.Empty);
        }

        /// <summary>
        /// Validates the specified entity against all validation rules.
        /// </summary>
        /// <param name="entity">The entity to validate.</param>
        /// <returns>
        /// A collection of validation results.
        /// </returns>
        public IEnumerable<IValidationResult> Validate(object entity) {
            // Throws for null or for the wrong type before any rule runs.
            var container = ValidEntityType(entity);
            // An empty property name selects all rules.
            return Validate(container, string.Empty);
        }

        /// <summary>
        /// Validates the specified property against all validation rules and returns the results.
        /// </summary>
        /// <param name="entity">The entity instance to validate.</param>
        /// <param name="propertyName">Name of the property to validate.</param>
        /// <returns>
        /// A collection of validation results.
        /// </returns>
        public IEnumerable<IValidationResult> Validate(object entity, string propertyName) {
            // Wraps the name in a one-item list; passing "" here runs all rules, the same as
            // Validate(object).
            return Validate(entity, new List<string>() { propertyName });
        }

        /// <summary>
        /// Validates the specified property against all validation rules and returns the results.
        /// </summary>
        /// <param name="entity">The entity instance to validate.</param>
        /// <param name="propertyNames">Names of the properties to validate.</param>
        /// <returns>
        /// A collection of validation results.
        /// </returns>
        public IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames) {
            // An empty list of names returns no results, but the entity is still type-checked
            // first, so a null entity still throws.
            var validationResults = new List<IValidationResult>();
            var container = ValidEntityType(entity);
            foreach (string item in propertyNames) {
                // Each name is validated separately, so a name that appears twice adds its
                // failures twice, and an empty string anywhere in the list runs the full rule set.
                var results = Validate(container, item);
                validationResults.AddRange(results);
            }
            return validationResults;
        }

        private IEnumerable<IValidationResult> Validate(IEmployeeSelfOnboardingContainer selfOnboardingContainer, string propertyName) {
            var validationResults = new List<IValidationResult>();
            // With a name given, only the rules registered under exactly that name run; an unknown
            // name matches no rules and yields no results.
            var rules = string.IsNullOrEmpty(propertyName) ? _rules : GetRulesByProperty(propertyName);
            foreach (var rule in rules) {
                // Successful outcomes are dropped, so the list holds only failures, each with the
                // code its test method set.
                var results = rule.ValidateRule(selfOnboardingContainer).Where(r => r.Code != ValidationCodes.Success);
                validationResults.AddRange(results);
            }

            return validationResults;
        }

        /// <summary>
        /// Check if the entity is <see cref="IEmployeeSelfOnboardingContainer" />
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static IEmployeeSelfOnboardingContainer ValidEntityType(object entity) {
            // A null entity throws NullArgumentsNotAllowed.
            if (entity == null) {
                throw new HuxleyApplicationException(ExceptionCodes.NullArgumentsNotAllowed);
            }

            IEmployeeSelfOnboardingContainer container = entity as IEmployeeSelfOnboardingContainer;
            // Any other type throws InvalidUserInputValue with the message in
            // LOG_ERROR_MESSAGE_INVALID_TYPE.
            if (!(entity is IEmployeeSelfOnboardingContainer)) {
                throw new HuxleyApplicationException(ExceptionCodes.InvalidUserInputValue, LOG_ERROR_MESSAGE_INVALID_TYPE);
            }

            return container;
        }

        #endregion

        #region Get Rule Descriptor

        /// <summary>
        /// Returns List of ValidationFramework.IBusinessRuleDescriptor.
        /// </summary>
        /// <param name="t">Object type to be checked for rule descriptor.</param>
        /// <returns>
        /// CollectionList of HuxleyFramework.ValidationFramework.IBusinessRuleDescriptor
        /// </returns>
        public IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type t) {
            // Makes one descriptor for each registered rule, pairing that rule with the type that
            // was passed in; the type does not filter which rules are included.
            List<IBusinessRuleDescriptor> listBusinessRuleDescriptor = new List<IBusinessRuleDescriptor>();
            foreach (IBusinessRule rule in _rules) {
                BusinessRuleDescriptor businessRuleDescriptor = new BusinessRuleDescriptor(t, rule);
                listBusinessRuleDescriptor.Add(businessRuleDescriptor);
            }
            return listBusinessRuleDescriptor;
        }

        /// <summary>
        /// Return list of IBusinessRule that matches with property param.
        /// </summary>
        /// <param name="property">Property as filter for IBusinessRule type list of rules.</param>
        /// <returns>
        /// A collection of IBusinessRule.
        /// </returns>
        protected IEnumerable<IBusinessRule> GetRulesByProperty(string property) {
            // Matching is an exact, case-sensitive string comparison, and the filter is evaluated
            // only when the caller enumerates it.
            return _rules.Where(r => r.PropertyName == property);
        }
        #endregion
    }
}
