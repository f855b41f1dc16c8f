/*
 * Loads and saves the data behind a payroll run. GetContainerObjectByFilter reads the payroll
 * settings and takes the run whose id is stored as ActivePayRunId, or starts a new run when none
 * is stored. It then resolves the employee filter and, when timesheets are enabled, gathers
 * timesheet summaries for the chosen employees. Processing goes through PerformProcessing, which
 * validates the run, turns the timesheet ticks into run lines, rebuilds the filter collections and
 * saves the run. It can also generate employee payment templates, then records the run as active
 * and submits the session. _isUseTimeSheet and _useTimesheetsWeekStarts must be refreshed by
 * GetTimeSheetSetting before timesheet work, and _payRun and _resultContainer carry processing
 * outputs back to the public ProcessContainer overloads.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Enums.Payroll;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.PayrollAU;
    using VALNEVIK.Huxley.API.ValueObjects;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.ApplicationServices.Core;
    using VALNEVIK.Huxley.BusinessLayer.Core;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.DataAccessLayer.Data;
    using VALNEVIK.Huxley.Presentation.API;
    using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
    using VALNEVIK.Huxley.Services.API.Core;
    using VALNEVIK.Huxley.Services.API.EntityServices;
    using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
    using VALNEVIK.Huxley.Services.API.Validation;
    using VALNEVIK.Huxley.Services.ARLiveBridge;
    using VALNEVIK.Huxley.ServiceModel;
    using VALNEVIK.Huxley.Utilities;
    using VALNEVIK.Huxley.Utilities.Context;

    /// <summary>
    /// Process Payroll ContainerService
    /// </summary>
    [RegisterProfiledType(typeof(API.IProcessPayrollContainerService), 0, 0)]
    [EndpointContract(typeof(API.IProcessPayrollContainerService))]
    public class ProcessPayrollContainerService :
        ObjectContainerBusinessServiceBase<ProcessPayrollContainer, API.IProcessPayrollContainer>,
        API.IProcessPayrollContainerService
    {
        #region Constants and Fields

        /// <summary>
        /// Name of the company property that stores the employee selection mode.
        /// GetEmployeeSelectionSetting reads it, and a missing or null value reads as 0.
        /// SavePayRunWithEmployeePaymentTemplate treats 0 as the filter-based multiple-employee
        /// mode and any other value as individual selection.
        /// </summary>
        private const String SelectPayPeriodMultipleEmps = "MultipleEmployees";
        /// <summary>
        /// Name of the company property that stores the pay frequency as an int, which is cast to
        /// EmployeePaymentFrequency when read. A missing or null value casts from 0.
        /// </summary>
        private const String SelectPayPeriodPayFreq = "PayFreq";
        /// <summary>
        /// Timesheet flags copied from company preferences by GetTimeSheetSetting. They hold
        /// whatever the last call read, so GetContainerObjectByFilter and PerformProcessing both
        /// call it before using them.
        /// </summary>
        private bool _isUseTimeSheet;
        /// <summary>
        /// Week start used by StartWeek only when _isUseTimeSheet is true; otherwise StartWeek
        /// falls back to Monday.
        /// </summary>
        private DayOfWeek _useTimesheetsWeekStarts;
        
        /// <summary>
        /// Service fields below are empty until their accessor in the Services region first runs,
        /// and are reused for the rest of this instance's life.
        /// </summary>
        private ICompanyPreferencesService _companyPreferencesService;

        private ISAPIWagesPayrollCategoryService _wagesService;

        private ICustomListValueService _customListValueService;
        private ICustomListService _customListService;
        private ICompanyPropertyService _companyPropertyService;
        private IIntPayRunService _payRunService;
        private IPayrollSettingsService _payrollSettingsService;

        private IPresentationPayrollService _presentationPayrollService;
        private IEmployeePayrollDetailsService _employeePayrollDetailsService;
        private ISAPIEmployeePaymentTemplateService _employeePaymentTemplateService;
        private IPresentationTimesheetService _presentationTimesheetService;
        private ISAPICardService _cardService;
        private IPresentationLookupService _presentationLookupService;

        /// <summary>
        /// Outputs of the most recent PerformProcessing on this instance. The ProcessContainer
        /// overloads with out parameters read them after base processing returns, so they must be
        /// assigned inside PerformProcessing before any return path that counts as success.
        /// </summary>
        private IPayRun _payRun;
        /// <summary>
        /// Replaced with a new ProcessPayrollResultContainer each time processing gets past
        /// validation, so results from an earlier run never mix with a new one.
        /// </summary>
        private IProcessPayrollResultContainer _resultContainer;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessPayrollContainerService"/> class.
        /// </summary>
        /// <param name="cf">The cf.</param>
        public ProcessPayrollContainerService(ICompanyFile cf)
            : base(cf)
        { }

        /// <summary>
        /// Setups the composite object.
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected override void SetupCompositeObject(CompositeObjectBase<ProcessPayrollContainer> composite)
        {
            // Base setup runs first so the composite's container exists before preferences,
            // lookups and settings are written into it.
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetCompanyPreferences(composite);

            //Lookup Values
            SetLookupValues(composite, SetType.EMP_PAY_FREQUENCY);
            // Each SetType is loaded with its own call, so a lookup set the screen needs must be
            // added here as another call.
            SetLookupValues(composite, SetType.PAYROLL_E_DET_STATUS);
            SetLookupValues(composite, SetType.PAYROLL_E_EMPLOYMENT_BASIS);
            SetLookupValues(composite, SetType.EMP_TYPE);
            SetLookupValues(composite, SetType.EMP_CLASSIFICATION_ID);

            // Seeds IsIndividualEmployeeSelection and FrequencyOptions from the company
            // properties. A fresh container therefore starts with the selection and frequency that
            // PerformFirstLoadAction last persisted.
            SetPayrollSettingsToContainer(composite.ObjectContainer);
        }

        /// <summary>
        /// Get the container by using filter
        /// </summary>
        /// <param name="objectSetVersions">The object set versions. (Not used)</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Composite object</returns>
        public ICompositeObject<API.IProcessPayrollContainer> GetContainerObjectByFilter(IEnumerable<IObjectSetVersion> objectSetVersions, IProcessPayrollFilter filter)
        {
            // The composite comes from the base class. A null composite or a null container
            // returns null before any payroll data is loaded, so callers must handle a null
            // result.
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer;
            if (container == null)
            {
                return null;
            }

            // Settings must be loaded before GetActiveRunData, which reads ActivePayRunId from
            // them to decide between loading a saved run and creating a new one.
            container.PayrollSettings = GetPayrollSettingsService().GetPayrollSettings();
            // Refreshes the timesheet fields now, because the _isUseTimeSheet check below and
            // StartWeek inside CreateEmployeePayrollTimeSheetSummary both depend on them.
            GetTimeSheetSetting();

            // Employee payroll details and classification lookups are loaded in full, with no
            // filtering, and copied into lists.
            container.AllEmployeePayrollDetails = GetEmployeePayrollDetailsService().GetAllItems().ToList();
            container.AllEmploymentClassificationLookup = PresentationLookupService.GetAllEmploymentClassificationLookups().ToList();

            // Active Pay Run if any
            GetActiveRunData(container);

            // first load
            filter = PerformFirstLoadAction(container, filter);                
                    
            // TimeSheet
            container.PayrollTimesheetSummaryList = new List<IPayrollTimesheetSummary>();
            // The summary list was set to an empty list just above, so callers see an empty list
            // rather than null when timesheets are off or no employee matches. The filter passed
            // on is the one PerformFirstLoadAction returned, which on first load carries the pay
            // period dates copied from the run.
            if (_isUseTimeSheet)
            {
                CreateEmployeePayrollTimeSheetSummary(container, filter);
            }            
            
            // The composite is returned with its container filled in place.
            return composite;
        }

        /// <summary>
        /// Prepares PayrollRun and its template collections. When no run is active, a new run gets
        /// default dates. The start becomes six days before the client's current time and the end
        /// becomes that current time, so the window spans seven calendar days counting both ends.
        /// </summary>
        private void GetActiveRunData(API.IProcessPayrollContainer container)
        {
            var activeRunValue = container.PayrollSettings.ActivePayRunId;
            container.IsActivePayRun = activeRunValue.HasValue;
            container.PayrollRun = activeRunValue.HasValue
                                       ? PayRunService.GetItemById(activeRunValue.Value)
                                       : PayRunService.GetNewItem();

            // DateTime.MinValue is treated as an unset date, which a run fresh from GetNewItem is
            // expected to have.
            if (container.PayrollRun.PayPeriodStart == DateTime.MinValue)
            {
                container.PayrollRun.PayPeriodStart = DateUtility.NowForClient().Subtract(new TimeSpan(6, 0, 0, 0));
            }

            if (container.PayrollRun.PayPeriodEnd == DateTime.MinValue)
            {
                container.PayrollRun.PayPeriodEnd = DateUtility.NowForClient();
            }

            // GetEmployeeFilterInfo and ProcessPayRunFilterBeforeSave both dereference
            // PayrollRun.Filter, so a missing filter is replaced with a new one here.
            if (container.PayrollRun.Filter == null)
            {
                container.PayrollRun.Filter = PayRunService.GetNewProcessPayrollEmployeeFilter();
            }

            // All three template collections are reset before the early return. A new run
            // therefore gets empty, non-null collections, and an active run has them replaced
            // below.
            container.EmployeePaymentTemplateSummary = new List<IEmployeePaymentTemplateSummary>();
            container.AllValidatedTemplates = new Dictionary<int, IEmployeePaymentTemplate>();
            container.AllPaymentTemplatesValiationResults = new Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>>();
            // Without an active run there are no saved templates to load or validate.
            if (!activeRunValue.HasValue)
            {
                return;
            }

            // Template summaries for the active run come from the presentation service and list
            // the template ids attached to that run.
            container.EmployeePaymentTemplateSummary =
                GetPresentationPayrollService()
                    .GetEmployeePaymentTemplatesByPayRun(activeRunValue.Value).ToList();

            // Loads every payment template, then keeps those whose Id matches some summary's
            // EmployeePaymentTemplateId. The nested FirstOrDefault makes the cost grow with
            // templates times summaries.
            var employeePaymentTemplates = EmployeePaymentTemplateService.GetAllItems().ToList().Where(x => container.EmployeePaymentTemplateSummary.FirstOrDefault(y => y.EmployeePaymentTemplateId == x.Id) != null).ToList();
            // Each kept template is aggregate-validated. The keys of that result then feed
            // GetValidatedTemplates, which indexes them by template Id.
            container.AllPaymentTemplatesValiationResults = GetPaymentTemplatesValidationResults(employeePaymentTemplates);
            container.AllValidatedTemplates = GetValidatedTemplates(container.AllPaymentTemplatesValiationResults.Select(a => a.Key).ToList());
        }

        /// <summary>
        /// On first load, copies the saved run's filter into the incoming filter. That covers
        /// period dates, the optional employee, basis, status, custom list values, identifiers and
        /// classifications, so the screen reopens with the choices stored on the run.
        /// </summary>
        private IProcessPayrollFilter GetEmployeeFilterInfo(API.IProcessPayrollContainer container, IProcessPayrollFilter filter)
        {
            var empFilterFromPayRunInfo = container.PayrollRun.Filter;
            filter.PayPeriodStart = container.PayrollRun.PayPeriodStart;
            filter.PayPeriodEnd = container.PayrollRun.PayPeriodEnd;

            // When the run has no employee, PayEmployeeId keeps whatever value the caller passed
            // in.
            if (container.PayrollRun.EmployeeId.HasValue)
            {
                filter.PayEmployeeId = container.PayrollRun.EmployeeId.Value;
            }

            filter.Basis = empFilterFromPayRunInfo.Basis;
            filter.Status = empFilterFromPayRunInfo.Status;

            // The three custom list filters are rebuilt from empty so only values saved on the run
            // appear. The classification list is replaced again further down.
            filter.CustomList1Filter = new List<int>();
            filter.CustomList2Filter = new List<int>();
            filter.CustomList3Filter = new List<int>();
            filter.EmploymentClassificationFilter = new List<int>();

            // customListDict maps each card-type custom list's Id to its ListIndex, and lists of
            // other types are left out. ToDictionary throws if two card lists share an Id.
            var customLists = GetCustomListService().GetAllItems().ToList();
            var customListValues = GetCustomListValueService().GetAllItems().ToList();
            var customListDict = customLists.Where(cl => cl.Type == CustomListType.CARD)
                                            .ToDictionary(cl => cl.Id, cl => cl.ListIndex);

            // Each saved value is matched to its custom list value by id, and First throws if the
            // value no longer exists. The value is then placed into CustomList1, 2 or 3 by its
            // list's ListIndex 0, 1 or 2; any other index is ignored.
            foreach (var selectedCustomListValue in empFilterFromPayRunInfo.CustomListValues)
            {
                var id = selectedCustomListValue.CustomListValueId;
                var selectedCustomList =
                    customListValues
                    .First(a => a.Id == id);

                // A value whose list is not a card list ends the loop. For saved values A from
                // card list index 0, then B from a non-card list, then C from card list index 1,
                // only A is added and CustomList2Filter stays empty.
                if (!customListDict.ContainsKey(selectedCustomList.CustomListId))
                {
                    break;
                }

                switch (customListDict[selectedCustomList.CustomListId])
                {
                    // selectedCustomList is a custom list value, so the id added to each filter is
                    // the value's id, not the list's.
                    case 0: filter.CustomList1Filter.Add(selectedCustomList.Id); break;
                    case 1: filter.CustomList2Filter.Add(selectedCustomList.Id); break;
                    case 2: filter.CustomList3Filter.Add(selectedCustomList.Id); break;
                }
            }

            // A null identifier string on the run becomes an empty string in the filter.
            filter.Identifiers = empFilterFromPayRunInfo.Identifiers ?? string.Empty;

            // Classification ids are taken straight from the run's saved classification rows.
            filter.EmploymentClassificationFilter = empFilterFromPayRunInfo.EmploymentClassifications.Select(a => a.EmploymentClassificationId).ToList();

            return filter;
        }

        /// <summary>
        /// First load takes the filter from the saved run. Otherwise the caller's Options and
        /// PaymentFrequency are copied into the container and written to the company properties, so
        /// the next SetPayrollSettingsToContainer starts from them.
        /// </summary>
        private IProcessPayrollFilter PerformFirstLoadAction(API.IProcessPayrollContainer container, IProcessPayrollFilter filter)
        {
            if (filter.IsFirstLoad)
            {
                return GetEmployeeFilterInfo(container, filter);
            }

            // Stores the numeric value of the Options enum. CreateEmployeePayrollTimeSheetSummary
            // later reads any value above 0 as individual selection, so the enum's numbering
            // decides which mode comes back.
            container.IsIndividualEmployeeSelection = (int)filter.Options;
            container.FrequencyOptions = filter.PaymentFrequency;
            // Both properties are written through the company property service on every load that
            // is not a first load, independently of whether a run is later saved.
            UpdateMultipleEmployeeSelectionCompanyPropertyService(container.IsIndividualEmployeeSelection);
            UpdatePayFrequencyCompanyPropertyService((int)container.FrequencyOptions);
            return filter;
        }

        /// <summary>
        /// Works out which employees are in scope for the pay period and fetches their timesheet
        /// summaries into the container.
        /// </summary>
        private void CreateEmployeePayrollTimeSheetSummary(API.IProcessPayrollContainer container, IProcessPayrollFilter filter)
        {
            container.PayrollTimesheetSummaryList = new List<IPayrollTimesheetSummary>();

            var empIdList = new List<int>();
            var employmentBasis = filter.Basis;
            var employmentStatus = filter.Status;

            // Options and PaymentFrequency are overwritten from the container. On first load they
            // therefore come from the company properties seeded in SetupCompositeObject; on later
            // loads they are the values PerformFirstLoadAction just copied in.
            filter.PaymentFrequency = container.FrequencyOptions;
            filter.Options = container.IsIndividualEmployeeSelection > 0
                                 ? ProcessPayrollEmployeeOptions.IndividualEmployee
                                 : ProcessPayrollEmployeeOptions.MultipleEmployees;
            // In multiple-employee mode the presentation service picks employees by frequency,
            // basis, status, classifications, the three custom list filters and identifiers.
            if (filter.Options == ProcessPayrollEmployeeOptions.MultipleEmployees)
            {
                //  Validate based on Group  Status
                //  Get Active Employee in the Group that may be processed next on next pay day
                //  Based on the Pay Freq of the Employee
                empIdList = GetPresentationPayrollService().GetEmployeeIdsByPaymentFrequency(filter.PaymentFrequency,
                                                          employmentBasis,
                                                          employmentStatus,
                                                          filter.EmploymentClassificationFilter,
                                                          filter.CustomList1Filter,
                                                          filter.CustomList2Filter,
                                                          filter.CustomList3Filter,
                                                          filter.Identifiers).ToList();
            }

            // In individual mode the list holds exactly one id, whatever PayEmployeeId holds.
            if (filter.Options == ProcessPayrollEmployeeOptions.IndividualEmployee)
            {
                empIdList.Add(filter.PayEmployeeId);
            }

            // With no employees the container keeps the empty summary list assigned at the start
            // of this method.
            if (!empIdList.Any()) return;

            // Summary
            // time sheet
            container.PayrollTimesheetSummaryList =
                        GetPresentationPayrollService().GetTimesheetForPayroll(
                            empIdList,
                            filter.PayPeriodStart,
                            filter.PayPeriodEnd,
                            StartWeek).ToList();
            
        }

        /// <summary>
        /// The preferences object must implement IIntCompanyPreferences; the direct cast throws
        /// InvalidCastException if it does not.
        /// </summary>
        private void GetTimeSheetSetting()
        {
            var companyPreferences = (IIntCompanyPreferences)CompanyPreferencesService().GetPreferences();
            _isUseTimeSheet = companyPreferences.UseTimesheets;
            _useTimesheetsWeekStarts = companyPreferences.UseTimesheetsWeekStarts;
        }

        /// <summary>
        /// Returns the stored selection mode, or 0 when the property is missing, is not an int
        /// property, or has no value.
        /// </summary>
        private int GetEmployeeSelectionSetting()
        {
            var property = GetCompanyPropertyService().GetPropertyByName(SelectPayPeriodMultipleEmps) as ICompanyPropertyInt;
            if (property != null && property.Value.HasValue)
            {
                return property.Value.Value;
            }

            return 0;
        }

        /// <summary>
        /// Reads the stored frequency, defaulting to the enum value cast from 0. Group frequency is
        /// not used with individual selection: a stored selection of 1 with a stored frequency of
        /// Group returns Weekly.
        /// </summary>
        private EmployeePaymentFrequency GetPaymentFrequencySetting()
        {
            var property = GetCompanyPropertyService().GetPropertyByName(SelectPayPeriodPayFreq) as ICompanyPropertyInt;
            var frequency = (EmployeePaymentFrequency)((property != null && property.Value.HasValue) ? property.Value.Value : 0);
            // Reads the selection property again rather than taking it from the container, so the
            // result always reflects the persisted values.
            if (GetEmployeeSelectionSetting() > 0 && frequency == EmployeePaymentFrequency.Group)
            {
                return EmployeePaymentFrequency.Weekly;
            }

            return frequency;
        }

        /// <summary>
        /// Set the settings saved as summary entities from services into the container
        /// </summary>
        /// <param name="container">Container</param>
        private void SetPayrollSettingsToContainer(API.IProcessPayrollContainer container)
        {
            // Both values come from the company properties. GetPaymentFrequencySetting reads the
            // selection property itself, so the order of these two assignments does not change the
            // result.
            container.IsIndividualEmployeeSelection = GetEmployeeSelectionSetting();
            container.FrequencyOptions = GetPaymentFrequencySetting();
        }

        #region [Services]

        /// <summary>
        /// Every accessor in this region creates its service through the base CreateService on
        /// first use and returns the cached instance afterwards.
        /// </summary>
        private ICompanyPreferencesService CompanyPreferencesService()
        {
            return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
        }

        /// <summary>
        /// Used only to load the wages category reported by
        /// ValidateHourlyWagesLinesForEntitlements.
        /// </summary>
        private ISAPIWagesPayrollCategoryService WagesService
        {
            get
            {
                return _wagesService ?? (_wagesService = CreateService<ISAPIWagesPayrollCategoryService>());
            }
        }

        private ICustomListValueService GetCustomListValueService()
        {
            return _customListValueService ?? (_customListValueService = CreateService<ICustomListValueService>());
        }

        private ICustomListService GetCustomListService()
        {
            return _customListService ?? (_customListService = CreateService<ICustomListService>());
        }

        private ICompanyPropertyService GetCompanyPropertyService()
        {
            return _companyPropertyService ?? (_companyPropertyService = CreateService<ICompanyPropertyService>());
        }

        /// <summary>
        /// Pay run service used to load, create and save runs, to build run lines and filter rows,
        /// and to run template operations.
        /// </summary>
        private IIntPayRunService PayRunService
        {
            get
            {
                return _payRunService ?? (_payRunService = CreateService<IIntPayRunService>());
            }
        }

        private IPayrollSettingsService GetPayrollSettingsService()
        {
            return _payrollSettingsService ?? (_payrollSettingsService = CreateService<IPayrollSettingsService>());
        }

        private IPresentationPayrollService GetPresentationPayrollService()
        {
            return _presentationPayrollService ?? (_presentationPayrollService = CreateService<IPresentationPayrollService>());
        }

        private IEmployeePayrollDetailsService GetEmployeePayrollDetailsService()
        {
            return _employeePayrollDetailsService ?? (_employeePayrollDetailsService = CreateService<IEmployeePayrollDetailsService>());
        }

        /// <summary>
        /// Besides loading templates, this service is cast to ISAPIAggregateValidatingService and
        /// IBusinessObjectService elsewhere in this class, so it must implement both.
        /// </summary>
        private ISAPIEmployeePaymentTemplateService EmployeePaymentTemplateService
        {
            get
            {
                return _employeePaymentTemplateService ?? (_employeePaymentTemplateService = CreateService<ISAPIEmployeePaymentTemplateService>());
            }
        }

        /// <summary>
        /// Used only when converting ticked timesheets into hourly allocation data while templates
        /// are saved.
        /// </summary>
        private IPresentationTimesheetService GetPresentationTimesheetService()
        {
            return _presentationTimesheetService ?? (_presentationTimesheetService = CreateService<IPresentationTimesheetService>());
        }

        /// <summary>
        /// Used only to load the employee card reported by ValidateHourlyWagesLinesForEntitlements.
        /// </summary>
        private ISAPICardService CardService
        {
            get
            {
                return _cardService ?? (_cardService = CreateService<ISAPICardService>());
            }
        }

        /// <summary>
        /// Used only to load employment classification lookups for the container.
        /// </summary>
        private IPresentationLookupService PresentationLookupService
        {
            get
            {
                return _presentationLookupService ?? (_presentationLookupService = CreateService<IPresentationLookupService>());
            }
        }

        #endregion [Services]

        /// <summary>
        /// this method validates the container before calling <see cref="ObjectContainerBusinessServiceBase&lt;TContainer, TProcess&gt;.ProcessContainer(TContainer, out IEnumerable&lt;IValidationResult&gt;)" />.
        /// </summary>
        /// <param name="container">the container</param>
        protected override void PreValidateContainer(API.IProcessPayrollContainer container)
        {
            // Base checks run first. A null PayrollRun is rejected here because PerformProcessing
            // and its helpers dereference it without further checks.
            base.PreValidateContainer(container);
            if (container.PayrollRun == null)
            {
                throw new ArgumentException("You must provide a PayrollRun to process", "container");
            }
        }

        /// <summary>
        /// method to call if you don't really care about the outputs of the container process
        /// </summary>
        /// <param name="container">container to process</param>
        /// <param name="payRun">payRun created (if any)</param>
        /// <param name="resultContainer">containing results of some operation</param>
        public void ProcessContainer(
            API.IProcessPayrollContainer container,
            out IPayRun payRun,
            out IProcessPayrollResultContainer resultContainer)
        {
            // payRun and resultContainer come from the fields that PerformProcessing fills, not
            // from a return value.
            ProcessContainer(container);
            payRun = _payRun;
            resultContainer = _resultContainer;
        }

        /// <summary>
        /// method to call if you don't really care about the outputs of the container process
        /// </summary>
        /// <param name="container">container to process</param>
        /// <param name="results">validation results (if any)</param>
        /// <param name="resultContainer">containing results of some operation</param>
        /// <param name="payRun">payRun created (if any)</param>
        /// <returns>true if successfully processed the container (and didn't have to create validation results)</returns>
        public bool ProcessContainer(
            API.IProcessPayrollContainer container,
            out IEnumerable<IValidationResult> results,
            out IPayRun payRun,
            out IProcessPayrollResultContainer resultContainer)
        {
            // On failure both outputs are set to null. PerformProcessing returns no results when
            // template generation fails with a code and stores that code in the result container,
            // so callers read ValidationCodes there rather than in results.
            if (ProcessContainer(container, out results))
            {
                payRun = _payRun;
                resultContainer = _resultContainer;
                return true;
            }

            payRun = null;
            resultContainer = null;
            return false;
        }

        /// <summary>
        /// Performs a validation of the container (via <see cref="ObjectContainerBusinessServiceBase&lt;TContainer, TProcess&gt;.ValidateContainer"/>).
        /// If the container passes validation it will be updated (this is where the main work happens).
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="context">Validation context</param>
        /// <param name="container">the container</param>
        /// <param name="ignoreWarnings">whether to halt if a warning is found</param>
        /// <returns>a container of validation results generated during the process</returns>
        protected override IEnumerable<IValidationResult> PerformProcessing(
            IDataContext session,
            IValidationContext context,
            API.IProcessPayrollContainer container,
            bool ignoreWarnings)
        {
            // A null container yields no results and saves nothing.
            var processPayrollContainer = container;
            if (processPayrollContainer == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // first we validate the pay run because we can't use the rule if the pay run is not valid
            var results = this.ValidateObject(container.PayrollRun, session, context).ToListWithCheck();

            // Any error from validating the run stops processing before anything is saved.
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }

            // Warnings also stop processing unless ignoreWarnings is set. For example, one warning
            // with ignoreWarnings false returns that warning and nothing is saved.
            if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning))
            {
                return results;
            }

            // Timesheet settings are refreshed because UpdateTimeSheetToContainer reads
            // _isUseTimeSheet. The new result container's dictionaries start empty so they are
            // non-null even when no templates are generated.
            GetTimeSheetSetting();
            _resultContainer = new ProcessPayrollResultContainer();
            _resultContainer.AllPaymentTemplatesValiationResults = new Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>>();
            _resultContainer.AllValidatedTemplates = new Dictionary<int, IEmployeePaymentTemplate>();
            // Timesheet lines and filter rows must be rebuilt before the save so the saved run
            // carries them.
            UpdateTimeSheetToContainer(processPayrollContainer);

            // we do this processing here because it's not the kind of thing where we would
            // normally want validation warnings
            ProcessPayRunFilterBeforeSave(processPayrollContainer);

            IPayRun savedPayRun;
            // The save's results replace the validation results. The container then holds the
            // saved run, whose Id SavePayRunWithEmployeePaymentTemplate needs.
            results = this.UpdateServiceObject<IIntPayRunService, IPayRun>(
                                        container.PayrollRun,
                                        out savedPayRun).ToListWithCheck();
            container.PayrollRun = savedPayRun;
            _payRun = savedPayRun;           

            // Mark selected employee templates active and create unapproved pay cents allocation entries
            // Aggregate validation is done before marking it active
            if (processPayrollContainer.IsSavePayRunTemplates)
            {
                // A non-zero code returns before UpdatePayrollSettings and SubmitChanges, so
                // neither the active-run setting nor the session changes are submitted on that
                // path.
                var validationCodes = SavePayRunWithEmployeePaymentTemplate(container);
                if (validationCodes != 0)
                {
                    // we don't create a validation here for two reasons
                    // 1. The container can't apply the validation to the UI because there are no properties
                    // 2. We already created the pay run above so it would look like it was ok
                     _resultContainer.ValidationCodes = validationCodes;
                    return Enumerable.Empty<IValidationResult>();
                }
            }

            // Errors from the save are checked only after any template generation, and they also
            // skip the settings update and the submit.
            if (results.Any(a => a.Severity == Severity.Error))
            {
                return results;
            }

            // Stores the saved run's id as the active run, so the next GetContainerObjectByFilter
            // reloads this run instead of starting a new one.
            UpdatePayrollSettings(processPayrollContainer.PayrollRun.Id);

            // The session must implement ISubmittableContext; this call commits the changes
            // pending in the session.
            var submittableContext = session as ISubmittableContext;
            submittableContext.SubmitChanges();

            return results;
        }

        /// <summary>
        /// The run's lines are always cleared first, so with timesheets off, or no summaries, the
        /// saved run has no timesheet lines.
        /// </summary>
        private void UpdateTimeSheetToContainer(API.IProcessPayrollContainer container)
        {
            container.PayrollRun.Lines.Clear();
            if (!_isUseTimeSheet || container.PayrollTimesheetSummaryList == null)
            {
                return;
            }

            foreach (var summary in container.PayrollTimesheetSummaryList)
            {
                // Every summary must have an entry in PayrollTimesheetCheckList; the indexer
                // throws KeyNotFoundException otherwise. Lookups use the summary object itself as
                // the key.
                var isChecked = container.PayrollTimesheetCheckList[summary];
                // One line is added per summary, ticked or not, with the employee, date and tick
                // flag.
                var timesheetSelectLine = PayRunService.GetNewTimesheetSelectionLine(
                                                                                summary.EmployeeId,
                                                                                summary.Date,
                                                                                isChecked);
                container.PayrollRun.Lines.Add(timesheetSelectLine);
            }
        }

        /// <summary>
        /// Replaces the filter's classification and custom list value rows with rows built from the
        /// container's id lists. GetEmployeeFilterInfo reads these rows back on the next first
        /// load. A null id list leaves the matching collection empty, and duplicate ids become
        /// duplicate rows.
        /// </summary>
        private void ProcessPayRunFilterBeforeSave(API.IProcessPayrollContainer container)
        {
            var filter = container.PayrollRun.Filter;
            filter.EmploymentClassifications.Clear();
            if (container.EmploymentClassificationsIds != null)
            {
                foreach (var employmentClassificationId in container.EmploymentClassificationsIds)
                {
                    var payrunEmploymentClassification = PayRunService.GetNewPayRunEmployeeClassification();
                    payrunEmploymentClassification.EmploymentClassificationId = employmentClassificationId;
                    filter.EmploymentClassifications.Add(payrunEmploymentClassification);
                }
            }

            filter.CustomListValues.Clear();
            if (container.CustomListValuesIds != null)
            {
                foreach (var customListValueId in container.CustomListValuesIds)
                {
                    var payRunCustomListValue = PayRunService.GetNewPayRunCustomListValue();
                    payRunCustomListValue.CustomListValueId = customListValueId;
                    filter.CustomListValues.Add(payRunCustomListValue);
                }
            }
        }

        private ValidationCodes SavePayRunWithEmployeePaymentTemplate(API.IProcessPayrollContainer container)
        {
            // Selection mode and frequency are read from the company properties, not from the
            // container.
            var empSelectionType = GetEmployeeSelectionSetting();
            var employeeIdList = new List<int>();
            var paymentFrequency = GetPaymentFrequencySetting();
            if (empSelectionType == 0)
            {
                var employmentBasis = container.PayrollRun.Filter.Basis;
                var employmentStatus = container.PayrollRun.Filter.Status;

                // Basis and status come from the run's saved filter, while classifications, custom
                // lists and identifiers come from the container's ProcessPayrollFilter.
                employeeIdList = GetPresentationPayrollService().GetEmployeeIdsByPaymentFrequency(paymentFrequency,
                                                                                      employmentBasis,
                                                                                      employmentStatus,
                                                                                      container.ProcessPayrollFilter.EmploymentClassificationFilter,
                                                                                      container.ProcessPayrollFilter.CustomList1Filter,
                                                                                      container.ProcessPayrollFilter.CustomList2Filter,
                                                                                      container.ProcessPayrollFilter.CustomList3Filter,
                                                                                      container.ProcessPayrollFilter.Identifiers).ToList();
                // When the filter finds nobody, the same query runs with an extra false argument.
                // If that finds employees, the returned code tells the user to change filters
                // rather than reporting that no employees exist.
                if (!employeeIdList.Any())
                {
                    employeeIdList =
                        GetPresentationPayrollService().GetEmployeeIdsByPaymentFrequency(
                            paymentFrequency, employmentBasis, employmentStatus,
                            container.ProcessPayrollFilter.EmploymentClassificationFilter,
                            container.ProcessPayrollFilter.CustomList1Filter,
                            container.ProcessPayrollFilter.CustomList2Filter,
                            container.ProcessPayrollFilter.CustomList3Filter,
                            container.ProcessPayrollFilter.Identifiers,
                            false).ToList();
                    if (employeeIdList.Any())
                    {
                        return ValidationCodes.PAYROLL_CHANGE_FILTERS_TO_BE_ABLE_TO_SEE_EMPLOYEE_PAYMENT_SUMMARY;
                    }
                }
            }
            else
            {
                // In individual mode a run without EmployeeId leaves the list empty, which leads
                // to PAYROLL_PROCESS_NO_CURRENT_EMPLOYEES below.
                if (container.PayrollRun.EmployeeId.HasValue)
                {
                    employeeIdList = new List<int> { container.PayrollRun.EmployeeId.Value };
                }
            }

            if (!employeeIdList.Any())
            {
                return ValidationCodes.PAYROLL_PROCESS_NO_CURRENT_EMPLOYEES;
            }

            // Converts timesheet information into a form suitable for the business objects to consume.

            var empListData = new List<EmployeePayRunData>();

            // Builds one EmployeePayRunData per employee, holding hourly allocation data taken
            // from ticked timesheets.
            foreach (var employeeId in employeeIdList)
            {
                var employeeData = new EmployeePayRunData
                                            {
                                                EmployeeId = employeeId,
                                            };

                var checkedTimesheetSummaries = new List<IPayrollTimesheetSummary>();

                // Only summaries with a true entry in PayrollTimesheetCheckList count; a missing
                // entry counts as unticked.
                foreach (var timesheetSummary in container.PayrollTimesheetSummaryList)
                {
                    if (container.PayrollTimesheetCheckList.ContainsKey(timesheetSummary)
                        && container.PayrollTimesheetCheckList[timesheetSummary])
                    {
                        checkedTimesheetSummaries.Add(timesheetSummary);
                    }
                }

                var summary = checkedTimesheetSummaries.Where(x => x.EmployeeId == employeeData.EmployeeId);

                // Summaries are grouped by a Date built from StartDate. Within each group only the
                // first summary's start, end and employee are used.
                var timesheetDateGrouping = summary.GroupBy(t => new Date(t.StartDate));

                foreach (var timesheetDate in timesheetDateGrouping)
                {
                    // The query window is clamped to the pay period: the later of the two starts
                    // and the earlier of the two ends. With a period from the 1st to the 7th and a
                    // summary spanning the 5th to the 11th, the window is the 5th to the 7th.
                    var payrunStartDate = container.PayrollRun.PayPeriodStart > timesheetDate.First().StartDate
                                                    ? container.PayrollRun.PayPeriodStart
                                                    : timesheetDate.First().StartDate;
                    var payrunEndDate = container.PayrollRun.PayPeriodEnd < timesheetDate.First().EndDate
                                                    ? container.PayrollRun.PayPeriodEnd
                                                    : timesheetDate.First().EndDate;
                    var timesheetSummaries = GetPresentationTimesheetService().GetTimesheetSummary(
                                                                                timesheetDate.First().EmployeeId,
                                                                                null,
                                                                                payrunStartDate,
                                                                                payrunEndDate);

                    // A null result from the timesheet service skips that date group.
                    if (timesheetSummaries == null) continue;

                    foreach (var timesheetSummary in timesheetSummaries)
                    {
                        // Remaining hours are Hour minus HoursPaid, or Hour alone when nothing was
                        // paid, or 0 when Hour is missing. For example, Hour 8 with HoursPaid 3
                        // gives 5.
                        var remainingHoursToBePaid = timesheetSummary.Hour.HasValue
                                                         ? timesheetSummary.HoursPaid.HasValue
                                                               ? timesheetSummary.Hour.Value -
                                                                 timesheetSummary.HoursPaid.Value
                                                               : timesheetSummary.Hour.Value
                                                         : decimal.Zero;

                        // Only a zero remainder is skipped. A negative remainder, where HoursPaid
                        // exceeds Hour, is still added.
                        if (remainingHoursToBePaid != decimal.Zero)
                        {
                            // The summary Id goes into the first parameter when the summary has no
                            // Activity and into the second when it has one.
                            employeeData.HourlyPayData.Add(
                                            timesheetSummary.Activity == null
                                                ? EmployeePaymentTemplateService.GetNewPayRunTimeAllocationData(
                                                    timesheetSummary.Id,
                                                    null,
                                                    remainingHoursToBePaid)
                                                : EmployeePaymentTemplateService.GetNewPayRunTimeAllocationData(
                                                    null,
                                                    timesheetSummary.Id,
                                                    remainingHoursToBePaid));
                        }
                    }
                }

                // Employees with no ticked hours are still added, with empty HourlyPayData.
                empListData.Add(employeeData);
            }


            // Following if condition has been added because on processing pay run without pay run id the code was directly going
            // to Pay Run service if block, and it was registering as the bug instead of better to be caught below as Error.
            var saveSingle = (container.IsIndividualEmployeeSelection == 1) || (paymentFrequency != EmployeePaymentFrequency.Group);
            // saveSingle, computed just above, is false only when IsIndividualEmployeeSelection is
            // not exactly 1 and the frequency is Group. A run whose Id is still new returns
            // PAY_RUN_DOES_NOT_EXIST before any templates are added.
            if (container.PayrollRun.Id.IsNew())
            {
                return ValidationCodes.PAY_RUN_DOES_NOT_EXIST;
            }

            // The returned templates are aggregate-validated. Summaries are reloaded from the
            // presentation service after the add, so they include the new templates.
            var templates = PayRunService.AddEmployeeTemplates(container.PayrollRun.Id, empListData, saveSingle);
            _resultContainer.EmployeePaymentSummary = GetPresentationPayrollService().GetEmployeePaymentTemplatesByPayRun(container.PayrollRun.Id).ToList();
            _resultContainer.AllPaymentTemplatesValiationResults = GetPaymentTemplatesValidationResults(templates);
            _resultContainer.AllValidatedTemplates = GetValidatedTemplates(_resultContainer.AllPaymentTemplatesValiationResults.Select(a => a.Key).ToList());
            return ValidationCodes.None;
        }

        /// <summary>
        /// Uses the configured week start only while _isUseTimeSheet is true, so
        /// GetTimeSheetSetting must run first for a meaningful value.
        /// </summary>
        private DayOfWeek StartWeek
        {
            get
            {
                return _isUseTimeSheet ? _useTimesheetsWeekStarts : DayOfWeek.Monday;
            }
        }

        /// <summary>
        /// Update Processing payroll Pay Frequency company property
        /// </summary>
        /// <param name="payFreq">The pay freq.</param>
        private void UpdatePayFrequencyCompanyPropertyService(int payFreq)
        {
            // If property does not exist, create and save new
            var property = GetCompanyPropertyService().GetPropertyByName(SelectPayPeriodPayFreq) as ICompanyPropertyInt;
            // A missing property is created with the value and inserted. An existing one has its
            // value replaced and is updated.
            if (property == null)
            {
                property = GetCompanyPropertyService().GetNewCompanyPropertyInt(SelectPayPeriodPayFreq, payFreq);
                GetCompanyPropertyService().InsertProperty(property);
                return;
            }

            // Set value of existing property and save
            property.Value = payFreq;
            GetCompanyPropertyService().UpdateProperty(property);
        }

        /// <summary>
        /// Update Processing payroll employee selection company property
        /// </summary>
        /// <param name="processMultipleEmployees">The process multiple employee.</param>
        private void UpdateMultipleEmployeeSelectionCompanyPropertyService(int processMultipleEmployees)
        {
            // If property does not exist, create and save new
            var property = GetCompanyPropertyService().GetPropertyByName(SelectPayPeriodMultipleEmps) as ICompanyPropertyInt;
            // Same pattern as the frequency property: insert when missing, otherwise update in
            // place.
            if (property == null)
            {
                property = GetCompanyPropertyService().GetNewCompanyPropertyInt(SelectPayPeriodMultipleEmps, processMultipleEmployees);
                GetCompanyPropertyService().InsertProperty(property);
                return;
            }

            // Set value of existing property and save
            property.Value = processMultipleEmployees;
            GetCompanyPropertyService().UpdateProperty(property);
        }

        /// <summary>
        /// Update the Pay Run id in the Payrollsettings for future user to come back and work with
        /// </summary>
        /// <param name="payRunId">The pay run id.</param>
        private void UpdatePayrollSettings(int? payRunId)
        {
            // The comparison on int? treats two nulls as equal. The settings are written only when
            // the stored id actually changes.
            var payrollSettings = GetPayrollSettingsService().GetPayrollSettings();

            if (payrollSettings.ActivePayRunId == payRunId)
            {
                return;
            }

            payrollSettings.ActivePayRunId = payRunId;
            GetPayrollSettingsService().UpdateItem(payrollSettings);
        }

        /// <summary>
        /// Clears the payroll settings active pay run flag.
        /// </summary>
        public void ClearActivePayRunFlagInPayrollSettings()
        {
            var payrollSettings = GetPayrollSettingsService().GetPayrollSettings();

            // Nothing is written when there are no settings or no active run. Once cleared, the
            // next GetContainerObjectByFilter starts a new run with default dates.
            if (payrollSettings == null || !payrollSettings.ActivePayRunId.HasValue)
            {
                return;
            }

            payrollSettings.ActivePayRunId = null;
            GetPayrollSettingsService().UpdateItem(payrollSettings);
        }

        /// <summary>
        /// Deletes the employee payment templates with the given ids
        /// </summary>
        /// <param name="employeePaymentTemplateIds">The employee payment template ids.</param>
        public void DeleteEmployeePaymentTemplates(IEnumerable<int> employeePaymentTemplateIds)
        {
            ((IBusinessObjectService<IEmployeePaymentTemplate>)EmployeePaymentTemplateService).DeleteItems(employeePaymentTemplateIds);
        }

        public void DeletePayRun(int payRunId)
        {
            // Only positive ids are passed to the service; 0 or a negative id is ignored without
            // error.
            if (payRunId > 0)
            {
                PayRunService.DeleteItem(payRunId);
            }
        }

        /// <summary>
        /// Execute the pay run and creates (collection) of unapproved pay event for bank account
        /// Decides if finalise tick box is checked or unchecked.
        /// </summary>
        /// <param name="payRunId">The pay run id.</param>
        /// <param name="templateIdsToDelete">The template ids to delete.</param>
        /// <param name="validationResults">The validation results.</param>
        /// <param name="ignoreWarning">if set to <c>true</c> [ignore warning].</param>
        /// <returns>
        /// A collection of unapproved pay events that can be written straight into to EmployeePaymentEvent table.
        /// </returns>
        public IEnumerable<IEmployeePaymentEvent> ExecutePayRunFromTemplates(int payRunId, IEnumerable<int> templateIdsToDelete, out IEnumerable<IValidationResult> validationResults, bool ignoreWarning)
        {
            // With ignoreWarning, the service overload that returns no validation output is used
            // and validationResults is set to empty. Otherwise the service fills
            // validationResults.
            if (ignoreWarning)
            {
                validationResults = Enumerable.Empty<IValidationResult>();

                return PayRunService.ExecutePayRunFromTemplates(payRunId, templateIdsToDelete);
            }

            return PayRunService.ExecutePayRunFromTemplates(payRunId, templateIdsToDelete, out validationResults);
        }

        /// <summary>
        /// Mark selected templates active.
        /// Note: This method does not aggregate VR
        /// </summary>
        /// <param name="payRunId">The pay run id.</param>
        /// <param name="selectedTemplateIds">The selected template ids.</param>
        public void MarkSelectedTemplatesActive(int payRunId, IEnumerable<int> selectedTemplateIds)
        {
            // Passes straight to the pay run service; no aggregate validation is done here.
            PayRunService.MarkSelectedTemplatesActive(payRunId, selectedTemplateIds);
        }

        /// <summary>
        /// Validate hourly wages lines against Entitlements.
        /// Out - Employee Name, Wages category and employee payment template id
        /// </summary>
        /// <param name="selectedEmployeeTemplatesList">The selected employee templates list.</param>
        /// <param name="employees">The employees.</param>
        /// <param name="wagesPayrollCategories">The wages payroll categories.</param>
        /// <param name="templateId">The template id.</param>
        public void ValidateHourlyWagesLinesForEntitlements(IEnumerable<int> selectedEmployeeTemplatesList, out ICard employees, out IWagesPayrollCategory wagesPayrollCategories, out int templateId)
        {
            // The outputs start as null, null and 0 and stay so when no conflict is found, so a
            // templateId of 0 signals that nothing was found.
            employees = null;
            wagesPayrollCategories = null;
            templateId = 0;

            // One summary data session, opened with true, is shared by every lookup in the loop
            // and disposed when the method returns.
            using (var session = CompanyFile.GetSummaryDataSession(true))
            {
                foreach (var eptId in selectedEmployeeTemplatesList)
                {
                    var eptTemplate = EmployeePaymentTemplateService.GetItemById(session, eptId);
                    // Only hourly wages lines are checked; other line types on the template are
                    // ignored.
                    var hourlyLines = eptTemplate.Lines.OfType<IEmployeePaymentTemplateHourlyWagesLine>().ToList();
                    if (hourlyLines.Any())
                    {
                        // Checks lines that have no entitlement category set and non-zero hours.
                        foreach (var pctLines in hourlyLines.Where(l => !l.EntitlementPayrollCategoryId.HasValue
                                                                      && l.Hours != decimal.Zero))
                        {
                            // When more than one of the employee's entitlements is linked to the
                            // line's wages category, the employee, category and template id are
                            // reported and the search stops. With two linked entitlements the
                            // method returns; with one it moves on.
                            if (EmployeePaymentTemplateService.GetEmployeeEntitlementIdsWithLinkedWagesPayrollCategory(session, eptTemplate.EmployeeId, pctLines.HourlyWagesPayrollCategoryId).Count() > 1)
                            {
                                employees = CardService.GetItemById(session, eptTemplate.EmployeeId);
                                wagesPayrollCategories = WagesService.GetItemById(session, pctLines.HourlyWagesPayrollCategoryId);
                                templateId = eptId;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the prev stp end-point availability.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <returns></returns>
        public bool GetIsStpPreviousBmsIdReady(string authToken)
        {
            // Calls InvokeGetStpBusinessDetails through RunNewStack.Execute with the company file
            // and token, and returns the IsStpPreviousBmsIdReady flag of the result.
            var invokeParam = new object[] { CompanyFile, authToken };
            var results = RunNewStack.Execute<IStpBusinessDetails>("InvokeGetStpBusinessDetails", invokeParam);
            return results.IsStpPreviousBmsIdReady;
        }

        private Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>> GetPaymentTemplatesValidationResults(IEnumerable<IEmployeePaymentTemplate> employeePaymentTemplates)
        {
            // Opens a summary session, with false, only for validation. Each template is validated
            // through the service cast to ISAPIAggregateValidatingService. Dictionary.Add throws
            // ArgumentException if the same template key appears twice.
            using (var validationSession = CompanyFile.GetSummaryDataSession(false))
            {
                var employeePaymentTemplatesValidationResults = new Dictionary<IEmployeePaymentTemplate, IEnumerable<IValidationResult>>();

                foreach (var employeePaymentTemplate in employeePaymentTemplates)
                {
                    var res = ((ISAPIAggregateValidatingService) EmployeePaymentTemplateService)
                        .ValidateAggregate(validationSession, employeePaymentTemplate);
                    employeePaymentTemplatesValidationResults.Add(employeePaymentTemplate, res);
                }

                return employeePaymentTemplatesValidationResults;
            }
        }

        /// <summary>
        /// Keys templates by Id. When two share an Id, the first one seen is kept and later ones
        /// are ignored.
        /// </summary>
        private Dictionary<int, IEmployeePaymentTemplate> GetValidatedTemplates(IEnumerable<IEmployeePaymentTemplate> employeePaymentTemplateSummaries)
        {
            var returnValue = new Dictionary<int, IEmployeePaymentTemplate>();

            foreach(var ept in employeePaymentTemplateSummaries)
            {
                if (!returnValue.ContainsKey(ept.Id))
                {
                    returnValue.Add(ept.Id, ept);
                }
            }

            return returnValue;
        }

    }
}
