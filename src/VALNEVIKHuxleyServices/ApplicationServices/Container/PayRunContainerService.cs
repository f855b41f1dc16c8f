/*
 * Serves pay-run requests for one company file by filling a composite object container with data
 * returned from named operations run through RunNewStack.Execute. SetupCompositeObject seeds
 * preferences, lookup sets and empty pay-run objects, and InitiatePayRun then copies setup status,
 * timesheets and parameters from the payroll-loaded check. StartPayRun and
 * EnhancePayrunCalculateStartPayrun first load tax tables for the payment date and turn any
 * failure into warning results rather than stopping. They then merge those warnings with the
 * results of the start or calculate operation and copy everything onto the container. The
 * reference data is moved into JSON in SerializedData and cleared from the container. The tax
 * table service is created on first use and reused by every later call on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ServiceModel.Serialization;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered as the IPayRunContainerService implementation for ProductCode.Huxley and
    /// ComplianceRegion.AU. The endpoint contract exposes the public methods below. Every remote
    /// operation goes through RunNewStack.Execute with an operation name, and the private Run…
    /// helpers supply each name.
    /// </summary>
    [RegisterProfiledType(typeof(IPayRunContainerService),
        ProductCode.Huxley,
        ComplianceRegion.AU)]
    [EndpointContract(typeof(IPayRunContainerService))]
    public class PayRunContainerService : ObjectContainerBusinessServiceBase<PayRunContainer, IPayRunContainer>, IPayRunContainerService
    {
        /// <summary>
        /// Backing field for TaxTableService; stays null until the property is first read.
        /// </summary>
        private ITaxTableService _taxTableService;

        /// <summary>
        /// Only hands the company file to the base class; no services are created here.
        /// </summary>
        public PayRunContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Lazily creates the tax table service and caches it. As long as CreateService returns a
        /// non-null service, each instance creates it once, and StartPayRun,
        /// EnhancePayrunCalculateStartPayrun and GetCurrentTaxTableRevisionDate all share the same
        /// service.
        /// </summary>
        private ITaxTableService TaxTableService =>
            _taxTableService ?? (_taxTableService = this.CreateService<ITaxTableService>());

        /// <summary>
        /// Runs the base setup first, so the composite and its ObjectContainer exist before the
        /// preference, account and lookup data are added to them.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PayRunContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // Preferences and default accounts are attached before the lookup sets. Each call adds
            // its own data to the same composite.
            this.SetUserPreferences(composite);
            this.SetCompanyPreferences(composite);
            this.SetDefaultAccounts(composite);

            // Nine lookup sets are loaded, one per SetType, so callers have the category,
            // frequency, method, accrual, classification, termination and state values the pay run
            // screens refer to.
            this.SetLookupValues(composite, SetType.PayrollCategoryType);
            this.SetLookupValues(composite, SetType.PaymentFrequencyType);
            this.SetLookupValues(composite, SetType.PaymentMethodType);
            this.SetLookupValues(composite, SetType.LeaveAccrualMethodType);
            this.SetLookupValues(composite, SetType.AwardClassificationTypeForEmployeePayrunStatus);
            this.SetLookupValues(composite, SetType.TerminationReasonType);
            this.SetLookupValues(composite, SetType.SickLeaveAccrualMethod);
            this.SetLookupValues(composite, SetType.LongServiceLeaveAccrualMethod);
            this.SetLookupValues(composite, SetType.ReportingState);

            // Puts the container in a "no pay run yet" state. The flag is false, the template list
            // is empty and PayRun is a fresh dynamic instance. PayRunParameters gets new Filter
            // and LeaveInAdvance objects, so later code can set their properties without creating
            // them first.
            var objectContainer = composite.ObjectContainer;
            objectContainer.HasActivePayrun = false;
            objectContainer.EmployeePaymentTemplates = new List<IEmployeePaymentTemplate>();
            objectContainer.PayRun = ARLiveDynamicType<VALNEVIK.Huxley.API.DTO.IPayRun>.NewInstance();
            var parameters = ARLiveDynamicType<IPayRunParameters>.NewInstance();
            parameters.Filter = ARLiveDynamicType<IPayRunFilter>.NewInstance();
            parameters.LeaveInAdvance = ARLiveDynamicType<IPayRunLeaveInAdvance>.NewInstance();
            objectContainer.PayRunParameters = parameters;
        }

        /// <summary>
        /// Loads the composite for the given versions and fills it from the payroll-loaded check.
        /// It returns null when either the composite or its container is missing, so callers must
        /// handle a null result.
        /// </summary>
        public ICompositeObject<IPayRunContainer> InitiatePayRun(IEnumerable<IObjectSetVersion> objectSetVersions,
            IStartPayRunContainer startPayRunContainer)
        {
            var compositeObject = this.GetCompositeObject(objectSetVersions);
            if (compositeObject == null)
            {
                return null;
            }

            IPayRunContainer objectContainer = compositeObject.ObjectContainer;
            if (objectContainer == null)
            {
                return null;

            }

            //This is to call DDL logic inside of String context
            var container = RunPayrollInitiateInNewStack(CompanyFile, startPayRunContainer, true);

            // Values below come from the CheckPayrollLoadedResult returned by the
            // InvokeCheckPayrollLoadedProcess operation, passed with ignoreWarnings set to true.
            objectContainer.PayrollSetupStatus = container.PayrollSetupStatus;
            objectContainer.PayrollTimesheetSummaries = container.PayrollTimesheetSummaries;

            // This call can write data. The first time it runs for a company in CurrentYear 2015,
            // it inserts a company property and updates the stored payroll settings (see
            // IsLaunchSuperRateChangeAssistant).
            objectContainer.IsLaunchSuperRateChangeAssistant = IsLaunchSuperRateChangeAssistant(container.PayrollSettings);
            objectContainer.PayRunParameters = container.PayRunParameters;
            objectContainer.SavedPayRunDocumentParameters = container.SavedPayRunDocumentParameters;
            objectContainer.ActivePayRunOldStack = container.PayRunActiveInOldStack;
            // Only when the check reports a pay run id does it load that pay run through
            // IPayRunService by id. That is done just to copy its pay period start and end into
            // ActivePayRunOldStackParameters; otherwise those parameters are left as they were.
            if (container.PayRunActiveInOldStack.HasValue)
            {
                var payService = CompanyFile.Application.CreateService<IPayRunService>(CompanyFile);
                var payrun = payService.GetItemById(container.PayRunActiveInOldStack.Value);
                
                var payRunOldStackParams = new ActivePayRunOldStackParams
                {
                    PayPeriodStart = payrun.PayPeriodStart,
                    PayPeriodEnd = payrun.PayPeriodEnd
                };
                objectContainer.ActivePayRunOldStackParameters = payRunOldStackParams;
            }
            return compositeObject;
        }

        /// <summary>
        /// Thin wrapper that runs the InvokeLoadPayRunDocument operation for this company file and
        /// returns its document.
        /// </summary>
        public IPayRunDocument LoadPayRunDocument()
        {
            return RunLoadPayRunDocumentInNewStack(CompanyFile);
        }

        /// <summary>
        /// Runs InvokeLoadTimeSheetsInNewStack with ignoreWarnings set to true and returns the
        /// summaries unchanged.
        /// </summary>
        public IList<IPayrollTimesheetSummaryProjection> LoadTimeSheets(IStartPayRunContainer startPayRunContainer)
        {
            return LoadTimeSheetsInNewStack(CompanyFile, startPayRunContainer, true);
        }
        
        /// <summary>
        /// Decides whether to show the super rate change assistant. It returns false for null
        /// settings or any CurrentYear other than 2015. On the first call in that year the marker
        /// property does not exist yet, so the method creates it, stores the BeforePayrun state and
        /// returns true. On later calls it only reports whether the state is still BeforePayrun.
        /// </summary>
        private bool IsLaunchSuperRateChangeAssistant(IPayrollSettingsProjection payrollSettings)
        {
            if (payrollSettings == null
                || payrollSettings.CurrentYear != 2015)
            {
                return false;
            }
            //Check to see if the change has been saved. If it has not it will return null.  
            var propertyService = this.CreateService<ICompanyPropertyService>();
            // A non-null result means the marker was inserted earlier. In that case nothing is
            // written, and the answer comes from the current execution state.
            var propertyResults = propertyService.GetPropertyByName("2015SuperRateChangeCheck");
            if ((propertyResults != null))
                return (payrollSettings.SuperRateAssistantExecutionState == SuperRateAssistantState.BeforePayrun);

            //If there is no result create a new company property with the key of 2015SuperRateChangeCheck
            var returnProperties = propertyService.GetNewCompanyPropertyBool("2015SuperRateChangeCheck", true);
            // The marker property is inserted before the settings are updated. A second call then
            // takes the early return above instead of writing again.
            propertyService.InsertProperty(returnProperties);

            // Reads the stored payroll settings through their own service and saves them with the
            // BeforePayrun state. Changing only the projection passed in would not persist the
            // state.
            var service = this.CreateService<IPayrollSettingsService>();
            var settings = service.GetPayrollSettings();
            settings.SuperRateAssistantExecutionState = SuperRateAssistantState.BeforePayrun;
            service.UpdateItem(settings);

            //Return that the launch super assistant is to occur
            payrollSettings.SuperRateAssistantExecutionState = SuperRateAssistantState.BeforePayrun;
            return true;
        }

        /// <summary>
        /// Loads the composite, loads tax tables for the payment date, runs
        /// InvokeStartNewPayRunProcess and copies its result onto the container. It returns null
        /// when the composite, its container or the parameters are null.
        /// </summary>
        public ICompositeObject<IPayRunContainer> StartPayRun(IEnumerable<IObjectSetVersion> objectSetVersions, IStartPayRunContainer payRunParameters)
        {
            var compositeObject = this.GetCompositeObject(objectSetVersions);
            var objectContainer = compositeObject?.ObjectContainer;
            if (objectContainer == null)
            {
                return null;
            }

            if (payRunParameters == null)
            {
                return null;
            }

            // The payment date picks the tax table. The revision date starts as the one in the
            // incoming parameters and is kept if every later step fails to produce one.
            DateTime paymentDate = payRunParameters.PayRunParameters.PaymentDate;
            var validationResults = new List<ValidationResult>();

            // Load tax table data if it is not loaded.
            DateTime? taxTableRevisionDate = payRunParameters.PayRunParameters.TaxTableRevisionDate;

            // On success the revision date comes from LoadTaxTableForDate. When that returns null,
            // it falls back to the service's GetTaxTableRevisionDate. Every failure below becomes
            // a warning, and the pay run still starts.
            try
            {
               TaxTableService.LoadTaxTableDataForDate(paymentDate);

                // LoadTaxTableForDate may throw HuxleyServiceException,
                // and all other exeptions except ThreadAbortException will be caught outside the try.
                var loadedTableRevisionDate = this.TaxTableService.LoadTaxTableForDate(paymentDate);
                taxTableRevisionDate = loadedTableRevisionDate != null ?
                    loadedTableRevisionDate : this.TaxTableService.GetTaxTableRevisionDate();
            }
            catch (HuxleyServiceException huxleyServiceException)
            {
                // A deprecated table is not an error by itself. The method fetches the revision
                // date with GetCurrentTaxTableRevisionDate and warns only when that date is
                // missing or belongs to an earlier payroll year.
                if (huxleyServiceException.ExceptionCode ==
                    ErrorCode.PayrollTaxTableDeprecated)
                {
                    try
                    {
                        taxTableRevisionDate = this.GetCurrentTaxTableRevisionDate(paymentDate);
                        if (taxTableRevisionDate != null)
                        {
                            // For example, if the revision date falls in an earlier payroll year
                            // than the payment date, a NoMatchingTableDataForPayrunPaymentDate
                            // warning is added. When both are in the same payroll year, no warning
                            // is added.
                            if (taxTableRevisionDate.Value.GetPayrollYear() < paymentDate.GetPayrollYear())
                            {
                                // SWC 26561
                                validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoMatchingTableDataForPayrunPaymentDate);
                            }
                        }
                        else // 8445 need to warn the customer users cannot start a wrong payrun using tax table that has year mismatch with base table
                        {
                            // No revision date could be found, so a
                            // NoAppliedTableDataForPayrunPaymentDate warning is added without an
                            // attached exception.
                            validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // if render issue, ignore and set the warning
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, ex);
                    }
                }
                else if (huxleyServiceException.ExceptionCode == ErrorCode.PayrollTaxTableNot5Years)
                {
                    // For PayrollTaxTableNot5Years the current revision date is still used. The
                    // warning carries the original service exception as its parameter.
                    try
                    {
                        taxTableRevisionDate = this.GetCurrentTaxTableRevisionDate(paymentDate);
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.PayrollTaxTableNot5Years, huxleyServiceException);
                    }
                    catch (Exception ex)
                    {
                        // if render issue, ignore and set the warning
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, ex);
                    }
                }
                else if (huxleyServiceException.ExceptionCode == ErrorCode.PayrollTaxTableNot5YearsForReferenceData)
                {
                    // Same handling as above, but with the reference-data code and its matching
                    // validation code.
                    try
                    {
                        taxTableRevisionDate = this.GetCurrentTaxTableRevisionDate(paymentDate);
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.PayrollTaxTableNot5YearsForReferenceData, huxleyServiceException);
                    }
                    catch (Exception ex)
                    {
                        // if render issue, ignore and set the warning
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, ex);
                    }
                }
                else
                {
                    // For any other service error code, a generic warning is added with the
                    // exception. The revision date keeps whatever value it had before the failure.
                    validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, huxleyServiceException);
                }
            }
            catch (Exception exception)
            {
                // Any non-service exception is handled the same way as an unknown service error
                // code.
                validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, exception);
            } 

            // Runs even when tax table warnings were collected, since ignoreWarnings is true; the
            // warnings are only reported, never used to stop the start.
            var container = RunInNewStack(CompanyFile, payRunParameters, true);
            // Union appends the tax table warnings after the operation's own results and drops
            // entries that compare equal, so a warning already present is not listed twice.
            container.ValidationResults = container.ValidationResults.Union(validationResults).ToList();

            objectContainer.HasActivePayrun = container.HasActivePayRun;
            objectContainer.PayRun = container.PayRun;
            objectContainer.PayRunParameters = container.PayRunParameters;
            // The revision date worked out above overwrites whatever the operation put in the
            // parameters and in the pay run. It is set on each of them only when that object is
            // non-null.
            if (container?.PayRunParameters != null)
            {
                objectContainer.PayRunParameters.TaxTableRevisionDate = taxTableRevisionDate;
            }

            if (container?.PayRun != null)
            {
                objectContainer.PayRun.TaxTableRevisionDate = taxTableRevisionDate;
            }
            objectContainer.EmployeePaymentTemplates = container.EmployeePaymentTemplates;
            objectContainer.ReferenceDataContainer = container.ReferenceDataContainer;
            objectContainer.ValidationResults = container.ValidationResults;
            objectContainer.MigratingSuperannuationGuaranteeInPayrun = container.MigratingSuperannuationGuaranteeInPayrun;
            // The reference data is sent only as JSON under the "ReferenceDataContainer" key in
            // SerializedData. The property is nulled afterwards, so callers must read it from
            // SerializedData.
            var serializer = new JsonSerializer();
            compositeObject.SerializedData = new Dictionary<string, string>
            {
                { "ReferenceDataContainer", serializer.Serialize(objectContainer.ReferenceDataContainer) }
            };
            objectContainer.ReferenceDataContainer = null;
            return compositeObject;
        }

        /// <summary>
        /// Run new payrun calculate for sample payslip
        /// </summary>
        public ICompositeObject<IPayRunContainer> EnhancePayrunCalculateStartPayrun(IEnumerable<IObjectSetVersion> objectSetVersions, IStartPayRunContainer payRunParameters)
        {
            // Same flow as StartPayRun, with the same null returns, tax table loading, warning
            // rules and result copying. The difference is that the operation run is
            // InvokeEnhancePayrunCalculateProcess.
            var compositeObject = this.GetCompositeObject(objectSetVersions);
            var objectContainer = compositeObject?.ObjectContainer;
            if (objectContainer == null)
            {
                return null;
            }

            if (payRunParameters == null)
            {
                return null;
            }

            DateTime paymentDate = payRunParameters.PayRunParameters.PaymentDate;
            var validationResults = new List<ValidationResult>();

            // Load tax table data if it is not loaded.
            DateTime? taxTableRevisionDate = payRunParameters.PayRunParameters.TaxTableRevisionDate;
            try
            {
                // Loads the tax table data and table for the payment date. Failures are turned
                // into warnings exactly as in StartPayRun.
                this.TaxTableService.LoadTaxTableDataForDate(paymentDate);

                // LoadTaxTableForDate may throw HuxleyServiceException,
                // and all other exeptions except ThreadAbortException will be caught outside the try.
                var loadedTableRevisionDate = this.TaxTableService.LoadTaxTableForDate(paymentDate);
                taxTableRevisionDate = loadedTableRevisionDate != null ?
                    loadedTableRevisionDate : this.TaxTableService.GetTaxTableRevisionDate();
            }
            catch (HuxleyServiceException huxleyServiceException)
            {
                if (huxleyServiceException.ExceptionCode ==
                    ErrorCode.PayrollTaxTableDeprecated)
                {
                    try
                    {
                        taxTableRevisionDate = this.GetCurrentTaxTableRevisionDate(paymentDate);
                        if (taxTableRevisionDate != null)
                        {
                            if (taxTableRevisionDate.Value.GetPayrollYear() < paymentDate.GetPayrollYear())
                            {
                                // SWC 26561
                                validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoMatchingTableDataForPayrunPaymentDate);
                            }
                        }
                        else // 8445 need to warn the customer users cannot start a wrong payrun using tax table that has year mismatch with base table
                        {
                            validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // if render issue, ignore and set the warning
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, ex);
                    }
                }
                else if (huxleyServiceException.ExceptionCode == ErrorCode.PayrollTaxTableNot5Years)
                {
                    try
                    {
                        taxTableRevisionDate = this.GetCurrentTaxTableRevisionDate(paymentDate);
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.PayrollTaxTableNot5Years, huxleyServiceException);
                    }
                    catch (Exception ex)
                    {
                        // if render issue, ignore and set the warning
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, ex);
                    }
                }
                else if (huxleyServiceException.ExceptionCode == ErrorCode.PayrollTaxTableNot5YearsForReferenceData)
                {
                    try
                    {
                        taxTableRevisionDate = this.GetCurrentTaxTableRevisionDate(paymentDate);
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.PayrollTaxTableNot5YearsForReferenceData, huxleyServiceException);
                    }
                    catch (Exception ex)
                    {
                        // if render issue, ignore and set the warning
                        validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, ex);
                    }
                }
                else
                {
                    validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, huxleyServiceException);
                }
            }
            catch (Exception exception)
            {
                validationResults = this.SetValidationResultAsWarning(validationResults, payRunParameters, ValidationCodes.NoAppliedTableDataForPayrunPaymentDate, exception);
            }

            // Runs the calculate operation with ignoreWarnings set to true. Its validation results
            // are merged with the tax table warnings by Union, as in StartPayRun.
            var container = RunEnhancePayrunCalculateProcessInNewStack(CompanyFile, payRunParameters, true);
            container.ValidationResults = container.ValidationResults.Union(validationResults).ToList();

            objectContainer.HasActivePayrun = container.HasActivePayRun;
            objectContainer.PayRun = container.PayRun;
            objectContainer.PayRunParameters = container.PayRunParameters;
            if (container?.PayRunParameters != null)
            {
                objectContainer.PayRunParameters.TaxTableRevisionDate = taxTableRevisionDate;
            }

            if (container?.PayRun != null)
            {
                objectContainer.PayRun.TaxTableRevisionDate = taxTableRevisionDate;
            }
            objectContainer.EmployeePaymentTemplates = container.EmployeePaymentTemplates;
            objectContainer.ReferenceDataContainer = container.ReferenceDataContainer;
            objectContainer.ValidationResults = container.ValidationResults;
            objectContainer.MigratingSuperannuationGuaranteeInPayrun = container.MigratingSuperannuationGuaranteeInPayrun;
            // As in StartPayRun, the reference data leaves only as serialized JSON in
            // SerializedData, and the container property is cleared.
            var serializer = new JsonSerializer();
            compositeObject.SerializedData = new Dictionary<string, string>
            {
                { "ReferenceDataContainer", serializer.Serialize(objectContainer.ReferenceDataContainer) }
            };
            objectContainer.ReferenceDataContainer = null;
            return compositeObject;
        }
        
        /// <summary>
        /// Adds one Warning-severity result to the list it is given and returns that same list, so
        /// the reassignments at the call sites keep the same object. The result points at
        /// PaymentDate on the incoming PayRunParameters, and its Parameters hold the exception as
        /// the only item, or null when there is none.
        /// </summary>
        private List<ValidationResult> SetValidationResultAsWarning(List<ValidationResult> validationResults, 
            IStartPayRunContainer payRunParameters, ValidationCodes validationCodes, Exception exception = null)
        {
            var validationResultToBeAdded = new ValidationResult(validationCodes, Severity.Warning);
            validationResultToBeAdded.BusinessObject = payRunParameters.PayRunParameters;
            validationResultToBeAdded.PropertyName = "PaymentDate";
            validationResultToBeAdded.Parameters = exception == null ? null : new object[] { exception };
            validationResults.Add(validationResultToBeAdded);
            return validationResults;
        }

        /// <summary>
        /// Get the current tax table revision date, when the tax table not yet loaded prior to process of
        /// exception that related to tax table, the payment date is for indicatation of the table.
        /// </summary>
        private DateTime? GetCurrentTaxTableRevisionDate(DateTime paymentDate)
        {
            // Passes false as the second argument, unlike the one-argument call in the try blocks.
            // When no date comes back, it returns the service's GetTaxTableRevisionDate, which may
            // itself be null.
            var revisionDate = this.TaxTableService.LoadTaxTableForDate(paymentDate, false);
            if (!revisionDate.HasValue)
            {
                return this.TaxTableService.GetTaxTableRevisionDate();
            }
            return revisionDate;
        }

        /// <summary>
        /// Runs InvokeSavePayRunDocument and discards its result; nothing on this service changes.
        /// </summary>
        public void SavePayRunDocument(IPayRunContainer container)
        {
            RunInNewStack(CompanyFile, container);
        }

        /// <summary>
        /// Runs InvokeDeletePayRunDocument for this company file with the trailing flag set to
        /// true.
        /// </summary>
        public void DeletePayRunDocument()
        {
            RunDeletePayRunInNewStack(CompanyFile);
        }

        /// <summary>
        /// Calls InvokeGetPayRunStatus directly through RunNewStack, without a private helper, and
        /// returns its status.
        /// </summary>
        public IPayRunStatus GetPayRunStatus()
        {
            return RunNewStack.Execute<IPayRunStatus>("InvokeGetPayRunStatus", CompanyFile);
        }

        /// <summary>
        /// Passes the employee id and category id array on to InvokeAddPayrollCategories; nothing
        /// is returned.
        /// </summary>
        public void AddPayrollCategories(int employeeId, int[] payrollCategories)
        {
            RunAddPayrollCategoriesInNewStack(CompanyFile, employeeId, payrollCategories);
        }

        /// <summary>
        /// Unlike the other operations here, this one passes false as its last argument. It returns
        /// only the ValidationResults of the result.
        /// </summary>
        public IEnumerable<IValidationResult> DeclareStpPayRun(IDeclareStpPayRunContainer container)
        {
            var result = RunNewStack.Execute<DeclareStpPayRunContainerResult>(
                "InvokeDeclareStpPayRun",
                CompanyFile, container, false);
            return result.ValidationResults;
        }

        /// <summary>
        /// Overload used for saving; the IStartPayRunContainer overload below starts a pay run. The
        /// argument type alone decides which operation runs.
        /// </summary>
        private PayRunDocumentContainerResult RunInNewStack(ICompanyFile companyFile, IPayRunContainer container)
        {
            var container2 = RunNewStack.Execute<PayRunDocumentContainerResult>("InvokeSavePayRunDocument",
                companyFile, container, true);
            return container2;
        }

        private IPayRunDocument RunLoadPayRunDocumentInNewStack(ICompanyFile companyFile)
        {
            return RunNewStack.Execute<IPayRunDocument>("InvokeLoadPayRunDocument", companyFile, true);
        }

        private void RunAddPayrollCategoriesInNewStack(ICompanyFile companyFile, int employeeId, int[] payrollCategories)
        {
            RunNewStack.Execute<object>("InvokeAddPayrollCategories", companyFile, employeeId, payrollCategories, true);
        }

        private void RunDeletePayRunInNewStack(ICompanyFile companyFile)
        {
            RunNewStack.Execute<object>("InvokeDeletePayRunDocument", companyFile, true);
        }

        /// <summary>
        /// Overload used by StartPayRun; ignoreWarnings is forwarded as given.
        /// </summary>
        private StartPayRunContainerResult RunInNewStack(ICompanyFile companyFile, IStartPayRunContainer parameters, bool ignoreWarnings)
        {
            return RunNewStack.Execute<StartPayRunContainerResult>("InvokeStartNewPayRunProcess", companyFile, parameters, ignoreWarnings);
        }

        private StartPayRunContainerResult RunEnhancePayrunCalculateProcessInNewStack(ICompanyFile companyFile, IStartPayRunContainer parameters, bool ignoreWarnings)
        {
            return RunNewStack.Execute<StartPayRunContainerResult>("InvokeEnhancePayrunCalculateProcess", companyFile, parameters, ignoreWarnings);
        }

        /// <summary>
        /// Used by InitiatePayRun; the result's PayrollSettings feeds
        /// IsLaunchSuperRateChangeAssistant.
        /// </summary>
        private CheckPayrollLoadedResult RunPayrollInitiateInNewStack(ICompanyFile companyFile, IStartPayRunContainer container, bool ignoreWarnings)
        {
            return RunNewStack.Execute<CheckPayrollLoadedResult>("InvokeCheckPayrollLoadedProcess", companyFile, container, ignoreWarnings);
        }

        /// <summary>
        /// Returns the operation's list unchanged, including a null list if the operation returns
        /// one.
        /// </summary>
        private IList<IPayrollTimesheetSummaryProjection> LoadTimeSheetsInNewStack(ICompanyFile companyFile, IStartPayRunContainer container, bool ignoreWarnings)
        {
            return RunNewStack.Execute<IList<IPayrollTimesheetSummaryProjection>>("InvokeLoadTimeSheetsInNewStack", companyFile, container, ignoreWarnings);
        }

        /// <summary>
        /// Result shape for the declare operation. ValidationResults starts empty, so a result that
        /// never sets it still gives an empty sequence.
        /// </summary>
        public class DeclareStpPayRunContainerResult
        {
            public IEnumerable<IValidationResult> ValidationResults { get; set; } = Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Result of the start and calculate operations. ValidationResults starts empty so the
        /// Union in StartPayRun has a sequence to work on even when the operation adds no results.
        /// EmployeePaymentTemplates starts as an empty list.
        /// </summary>
        public class StartPayRunContainerResult
        {
            public bool HasActivePayRun { get; set; }
            public VALNEVIK.Huxley.API.DTO.IPayRun PayRun { get; set; }
            public IList<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; } = new List<IEmployeePaymentTemplate>();
            public IPayRunParameters PayRunParameters { get; set; }
            public IEnumerable<IValidationResult> ValidationResults { get; set; } = Enumerable.Empty<IValidationResult>();
            public IPayRunReferenceDataContainer ReferenceDataContainer { get; set; }
            public bool MigratingSuperannuationGuaranteeInPayrun { get; set; }
        }

        /// <summary>
        /// Result of the payroll-loaded check. InitiatePayRun reads settings, setup status,
        /// timesheet summaries, both sets of parameters and PayRunActiveInOldStack from it.
        /// </summary>
        public class CheckPayrollLoadedResult
        {
            public IPayrollSettingsProjection PayrollSettings { get; set; } 
            public PayrollSetupStatus PayrollSetupStatus { get; set; }
            public List<IPayrollTimesheetSummaryProjection> PayrollTimesheetSummaries { get; set; }
            
            public IPayRunParameters PayRunParameters { get; set; }
            public IPayRunParameters SavedPayRunDocumentParameters { get; set; }
            public int? PayRunActiveInOldStack { get; set; }
            public ActivePayRunOldStackParams OldStackPayRunParams { get; set; }
        }

        /// <summary>
        /// Has no members; it is the type returned by the save operation, whose result
        /// SavePayRunDocument discards.
        /// </summary>
        public class PayRunDocumentContainerResult
        {
        }
    }
}
