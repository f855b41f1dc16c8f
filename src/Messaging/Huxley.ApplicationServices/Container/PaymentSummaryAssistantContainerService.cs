/*
 * Builds and saves the data a payment summary assistant works on for the current payroll year.
 * SetupContainerObject is the hub: it reads the payroll year from settings, finds the electronic
 * reporting specification for that year's end date, and loads the matching session or prepares an
 * unsaved one. Each save method validates part of the data template, stores the session and
 * template through SavePaymentSummarySetupData, and returns a container rebuilt from storage by
 * SetupContainerObject. Employee summaries are saved in one of two ways. When every summary is
 * new, they are validated and then handed to RunNewStack as a batch; otherwise each one goes
 * through UpdateServiceObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Validation;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Presentation.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// <para>Object Container business service for <see cref="IPaymentSummaryAssistantContainer">IPaymentSummaryAssistantContainer</see> class.</para>
    /// </summary>
    [RegisterProfiledType(typeof(IPaymentSummaryAssistantContainerService), ProductCode.Payroll, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IPaymentSummaryAssistantContainerService))]
    public class PaymentSummaryAssistantContainerService : ObjectContainerBusinessServiceBase<PaymentSummaryAssistantContainer, IPaymentSummaryAssistantContainer>, IPaymentSummaryAssistantContainerService
    {
        /// <summary>
        /// These stay null until the matching property below first reads them. After that, the same
        /// service instance is reused for the life of this object.
        /// </summary>
        private IPresentationPayrollService _presentationPayrollService;
        private ISAPIPaymentSummarySessionService _paymentSummarySessionService;
        private ISAPIPayrollSettingsService _payrollSettingService;
        private ISAPIElectronicReportingSpecificationService _electronicReportingSpecService;
        private ISAPIElectronicReportingSpecificationDataTemplateService _electronicReportingSpecDataTemplateService;
        private ISAPIEmployeePaymentSummaryService _employeePaymentSummaryService;
        private ISAPIEmployeePayrollDetailsService _employeePayrollDetailsService;

        public PaymentSummaryAssistantContainerService(ICompanyFile cf) : base(cf)
        {
        }

        #region Service section

        /// <summary>
        /// Each service property uses the same pattern: on the first get it calls CreateService,
        /// caches the result in its field, and returns the cached instance on every later get.
        /// </summary>
        private IPresentationPayrollService PresentationPayrollService
        {
            get
            {
                if (this._presentationPayrollService == null) this._presentationPayrollService = this.CreateService<IPresentationPayrollService>();
                return this._presentationPayrollService;
            }
        }

        private ISAPIPaymentSummarySessionService PaymentSummarySessionService
        {
            get
            {
                if (this._paymentSummarySessionService == null) this._paymentSummarySessionService = this.CreateService<ISAPIPaymentSummarySessionService>();
                return this._paymentSummarySessionService;
            }
        }

        private ISAPIPayrollSettingsService PayrollSettingService
        {
            get
            {
                if (this._payrollSettingService == null) this._payrollSettingService = this.CreateService<ISAPIPayrollSettingsService>();
                return this._payrollSettingService;
            }
        }

        private ISAPIElectronicReportingSpecificationService ElectronicReportingSpecService
        {
            get
            {
                if (this._electronicReportingSpecService == null) this._electronicReportingSpecService = this.CreateService<ISAPIElectronicReportingSpecificationService>();
                return this._electronicReportingSpecService;
            }
        }

        private ISAPIElectronicReportingSpecificationDataTemplateService ElectronicReportingSpecDataTemplateService
        {
            get
            {
                if (this._electronicReportingSpecDataTemplateService == null) this._electronicReportingSpecDataTemplateService = this.CreateService<ISAPIElectronicReportingSpecificationDataTemplateService>();
                return this._electronicReportingSpecDataTemplateService;
            }
        }

        private ISAPIEmployeePaymentSummaryService EmployeePaymentSummaryService
        {
            get
            {
                if (this._employeePaymentSummaryService == null) this._employeePaymentSummaryService = this.CreateService<ISAPIEmployeePaymentSummaryService>();
                return this._employeePaymentSummaryService;
            }
        }

        private ISAPIEmployeePayrollDetailsService EmployeePayrollDetailsService
        {
            get
            {
                if (this._employeePayrollDetailsService == null) this._employeePayrollDetailsService = this.CreateService<ISAPIEmployeePayrollDetailsService>();
                return this._employeePayrollDetailsService;
            }
        }

        #endregion

        #region Overridden methods
        /// <summary>
        /// After the base setup, this adds four lookup sets and attaches a validation rule set for
        /// each detail type. The company details rules come from the specification service, the
        /// company contact rules from the data template service, and the other four rule sets from
        /// the employee payment summary service.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PaymentSummaryAssistantContainer> composite)
        {
            base.SetupCompositeObject(composite);

            this.SetLookupValues(composite, SetType.Countries);
            this.SetLookupValues(composite, SetType.Jurisdictions);
            this.SetLookupValues(composite, SetType.ReportableFringeBenefitReasons);
            this.SetLookupValues(composite, SetType.ProviderRepresentativeTitles);
            var container = composite.ObjectContainer;

            container.PaymentSummaryCompanyDetailsRules = this.ElectronicReportingSpecService.GetValidationRules(typeof(IPaymentSummaryCompanyDetails));
            container.PaymentSummaryCompanyContactDetailsRules = this.ElectronicReportingSpecDataTemplateService.GetValidationRules(typeof(IPaymentSummaryCompanyContactDetails));
            container.ReportableEmployeePaymentSummaryFieldRules = this.EmployeePaymentSummaryService.GetValidationRules(typeof(IReportableEmployeePaymentSummaryField));
            container.EmployeePaymentSummaryRules = this.EmployeePaymentSummaryService.GetValidationRules(typeof(IEmployeePaymentSummary));
            container.PaymentSummaryProviderRules = this.EmployeePaymentSummaryService.GetValidationRules(typeof(IPaymentSummaryProviderDetails));
            container.PaymentSummaryProviderContactRules = this.EmployeePaymentSummaryService.GetValidationRules(typeof(IPaymentSummaryProviderContactDetails));

        }

        /// <summary>
        /// The return value of SetupContainerObject is ignored here. If no usable specification
        /// exists, the container keeps only ElectronicReportingSpecification (null or new), and its
        /// other fields stay at their defaults.
        /// </summary>
        public override void SetupContainerObjectNewContainer(PaymentSummaryAssistantContainer container)
        {
            this.SetupContainerObject(container);
        }

        #endregion


        /// <summary>
        /// Returns null when SetupContainerObject finds no saved specification for the current
        /// payroll year.
        /// </summary>
        internal IPaymentSummaryAssistantContainer GetPaymentSummaryAssistantContainer()
        {
            var container = new PaymentSummaryAssistantContainer();
            return this.SetupContainerObject(container);
        }

        private PaymentSummaryAssistantContainer SetupContainerObject(PaymentSummaryAssistantContainer container)
        {

            // The payroll year comes from settings, and DateUtility turns it into that year's end
            // date. That date is what selects the specification.
            var payrollYear = this.PayrollSettingService.GetPayrollSettings().CurrentYear;
            var payrollYearEndDate = DateUtility.PayrollYearEndDate(payrollYear);
            var electronicReportingSpecification = this.ElectronicReportingSpecService.GetElectronicReportingSpecification(payrollYearEndDate);

            // The specification is assigned before the check below, so the caller's container
            // records it even when the method then returns null.
            container.ElectronicReportingSpecification = electronicReportingSpecification;
            // A missing specification or one still marked IsNew means there is nothing to attach a
            // session or template to, so null is returned.
            if (electronicReportingSpecification == null || electronicReportingSpecification.IsNew)
            {
                return null;
            }

            var paymentSummarySession = this.PaymentSummarySessionService.GetPaymentSummarySession(payrollYear, electronicReportingSpecification.Id);

            // With no session stored for this year and specification, a new item is filled in but
            // not saved. SavePaymentSummarySetupData inserts it later because it is still IsNew.
            if (paymentSummarySession == null)
            {
                paymentSummarySession = this.PaymentSummarySessionService.GetNewItem();
                paymentSummarySession.PayrollYear = payrollYear;
                paymentSummarySession.ElectronicReportingSpecificationId = electronicReportingSpecification.Id;
                container.IsFirstRun = true;
            }
            else
            {
                // An existing session still counts as a first run until employee payment summaries
                // exist for its id.
                container.IsFirstRun = !this.EmployeePaymentSummaryService.AreEmployeePaymentSummariesForSession(paymentSummarySession.Id);
            }

            container.PayrollYear = payrollYear;
            container.PaymentSummarySession = paymentSummarySession;
            // The data template is loaded by the id held on the specification, not by the payroll
            // year.
            container.ElectronicReportingSpecificationDataTemplate = this.ElectronicReportingSpecDataTemplateService.GetItemById(electronicReportingSpecification.ElectronicReportingSpecificationDataTemplateId);

            return container;
        }

        /// <summary>
        /// Only company details and contact details are validated here. A result with
        /// Severity.Message from either check blocks the save, and both result sets are merged with
        /// Union, which drops duplicate results, into one exception.
        /// </summary>
        public IPaymentSummaryAssistantContainer SavePaymentSetupCompanyDetailsData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate, bool prepareNewProviderDetails)
        {
            // validate the SAPIElectronicReportingSpecDataTemplateService object
            var companyDetailsValidation = this.ElectronicReportingSpecDataTemplateService.Validate(electronicReportSpecDataTemplate.CompanyDetails);
            var companyDetailsContactValidation = this.ElectronicReportingSpecDataTemplateService.Validate(electronicReportSpecDataTemplate.ContactDetails);

            if (companyDetailsValidation.Any(r => r.Severity == Severity.Message) || companyDetailsContactValidation.Any(r => r.Severity == Severity.Message))
            {
                throw new HuxleyValidationException(companyDetailsValidation.Union(companyDetailsContactValidation));
            }

            // The cast result is null when SetupContainerObject finds no usable specification.
            var container = SavePaymentSummarySetupData(paymentSummarySession, electronicReportSpecDataTemplate) as PaymentSummaryAssistantContainer;

            // When requested, blank provider details and provider contact details are attached,
            // ready for the next step of the assistant.
            if (prepareNewProviderDetails)
            {
                container.NewProviderDetails = this.ElectronicReportingSpecDataTemplateService.GetNewProviderDetails();
                container.NewProviderContactDetails = this.ElectronicReportingSpecDataTemplateService.GetNewProviderContactDetails();
            }

            return container;
        }

        /// <summary>
        /// Follows the same pattern as SavePaymentSetupCompanyDetailsData, but checks the provider
        /// details and provider contact details. It never prepares extra objects.
        /// </summary>
        public IPaymentSummaryAssistantContainer SavePaymentSetupProviderDetailsData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate)
        {
            // validate the SAPIElectronicReportingSpecDataTemplateService object
            var providerDetailsValidation = this.ElectronicReportingSpecDataTemplateService.Validate(electronicReportSpecDataTemplate.ProviderDetails);
            var providerContactDetailsValidation = this.ElectronicReportingSpecDataTemplateService.Validate(electronicReportSpecDataTemplate.ProviderContactDetails);

            if (providerDetailsValidation.Any(r => r.Severity == Severity.Message) || providerContactDetailsValidation.Any(r => r.Severity == Severity.Message))
            {
                throw new HuxleyValidationException(providerDetailsValidation.Union(providerContactDetailsValidation));
            }

            return SavePaymentSummarySetupData(paymentSummarySession, electronicReportSpecDataTemplate) as PaymentSummaryAssistantContainer;
        }

        /// <summary>
        /// Each element comes from a separate GetNew call, so a request for 3 returns three
        /// distinct blank refs. Zero or a negative count returns an empty list.
        /// </summary>
        public List<IStandardPaymentSummaryFieldPayrollCategoryRef> GetNewStandardPaymentSummaryFieldPayrollCategoryRef(int numberOfNewCategoryRef)
        {
            var categoryRefList = new List<IStandardPaymentSummaryFieldPayrollCategoryRef>();

            for (int i = 0; i < numberOfNewCategoryRef; i++)
            {
                categoryRefList.Add(this.ElectronicReportingSpecDataTemplateService.GetNewStandardPaymentSummaryFieldPayrollCategoryRef());
            }

            return categoryRefList;
        }

        /// <summary>
        /// The session is inserted only while IsNew, and the template is always updated. The
        /// returned container is then rebuilt from scratch by SetupContainerObject, so it reflects
        /// what was stored rather than the objects passed in.
        /// </summary>
        public IPaymentSummaryAssistantContainer SavePaymentSummarySetupData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate)
        {
            // SAVE
            if (paymentSummarySession.IsNew)
            {
                paymentSummarySession = this.PaymentSummarySessionService.InsertItem(paymentSummarySession);
            }

            this.ElectronicReportingSpecDataTemplateService.UpdateItem(electronicReportSpecDataTemplate);

            return this.SetupContainerObject(new PaymentSummaryAssistantContainer());
        }

        /// <summary>
        /// Saves as SavePaymentSummarySetupData does, then adds the employee summaries for the id
        /// on the session object that was passed in.
        /// </summary>
        public IPaymentSummaryAssistantContainer SavePaymentSummarySetupFieldsData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate)
        {
            var container = (SavePaymentSummarySetupData(paymentSummarySession, electronicReportSpecDataTemplate) as PaymentSummaryAssistantContainer);

            container.EmployeePaymentSummaries = this.EmployeePaymentSummaryService.GetEmployeePaymentSummaries(paymentSummarySession.Id);

            return container;
        }


        /// <summary>
        /// Builds a bare container holding only the employee summaries and the generated employer
        /// amounts. Lookups, rules, specification and session are not set.
        /// </summary>
        public IPaymentSummaryAssistantContainer GetEmployeePaymentSummaryData(int paymentSessionId)
        {
            return new PaymentSummaryAssistantContainer()
            {
                EmployeePaymentSummaries = this.EmployeePaymentSummaryService.GetEmployeePaymentSummaries(paymentSessionId),
                ReportableEmployerPaymentSummaries = this.EmployeePaymentSummaryService.CalculateGeneratedAmounts(paymentSessionId)
            };
        }

        /// <summary>
        /// Passes straight through to the employee payment summary service, as
        /// CalculateReportableEmployerSuper below does.
        /// </summary>
        public IEnumerable<IReportableEmployerPaymentSummary> CalculateGeneratedAmounts(int paymentSummarySessionId)
        {
            return this.EmployeePaymentSummaryService.CalculateGeneratedAmounts(paymentSummarySessionId);
        }

        public IEnumerable<IReportableEmployerPaymentSummary> CalculateReportableEmployerSuper(int paymentSummarySessionId)
        {
            return this.EmployeePaymentSummaryService.CalculateReportableEmployerSuper(paymentSummarySessionId);
        }

        public IPaymentSummaryAssistantContainer SavePaymentSummaryEmployeeData(IEnumerable<IEmployeePaymentSummary> employeePaymentSummaries)
        {
            // Validate each of the employee payments summaries that are passed in
            var container = new PaymentSummaryAssistantContainer();

            // The batch path is taken only when the collection is non-null and every item IsNew.
            // An empty collection also qualifies, because All returns true when there are no
            // items.
            if (CanRunNewStack(employeePaymentSummaries))
            {
                // All summaries are validated before any of them is handed to the batch process. A
                // single Message-severity result aborts the whole save.
                var validationResults = EnforceOldStackValidation(employeePaymentSummaries);

                if (validationResults.Any(v => v.Severity == Severity.Message))
                    throw new HuxleyValidationException(validationResults);

                // The batch result supplies only the session id. The saved summaries are then read
                // back through student, a service created via Application.CreateService rather
                // than the cached property.
                var result = RunInNewStack(CompanyFile, employeePaymentSummaries);
                var student = Application.CreateService<ISAPIEmployeePaymentSummaryService>(CompanyFile);
                container.EmployeePaymentSummaries = student.GetEmployeePaymentSummaries(result.EmployeePaymentSummarySessionId);
                return container;
            }

            // For mixed or existing summaries, each one is updated in turn. The first one that
            // returns a Message-severity result throws, and any summaries before it in the loop
            // have already gone through UpdateServiceObject.
            var updatedEmployeePaymentSummaries = new List<IEmployeePaymentSummary>();

            foreach (var employeeSummary in employeePaymentSummaries)
            {
                IEmployeePaymentSummary updatedEmployeePaymentSummary;
                var employeePaymentSummaryValidationResults = UpdateServiceObject<ISAPIEmployeePaymentSummaryService, IEmployeePaymentSummary>(employeeSummary, out updatedEmployeePaymentSummary);

                if (employeePaymentSummaryValidationResults.Any(v => v.Severity == Severity.Message))
                {
                    throw new HuxleyValidationException(employeePaymentSummaryValidationResults);
                }

                updatedEmployeePaymentSummaries.Add(updatedEmployeePaymentSummary);
            }

            container.EmployeePaymentSummaries = updatedEmployeePaymentSummaries;

            return container;
        }

        /// <summary>
        /// Validates every summary as an aggregate inside one unit of work, sharing a single
        /// validation context. It collects all results instead of stopping at the first failure.
        /// The list is fully built before the using block disposes the unit of work.
        /// </summary>
        IEnumerable<IValidationResult> EnforceOldStackValidation(IEnumerable<IEmployeePaymentSummary> employeePaymentSummaries)
        {
            using (var unitOfWork = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(true))
            {
                var validationContext = GetValidationContext(true);
                var validationResults = new List<IValidationResult>();

                foreach (var employeePaymentSummary in employeePaymentSummaries)
                {
                    validationResults.AddRange(
                        ValidateAggregate(employeePaymentSummary,
                            unitOfWork,
                            validationContext));
                }
                return validationResults;
            }
        }

        /// <summary>
        /// Static, so it needs only the company file. It delegates to RunNewStack.Execute using the
        /// process name "InvokeSavePaymentSummaryProcess" and returns that call's typed result.
        /// </summary>
        public static PaymentSummaryAssistantContainerResult RunInNewStack(ICompanyFile companyFile, IEnumerable<IEmployeePaymentSummary> employeePaymentSummaries)
        {
            return RunNewStack.Execute<PaymentSummaryAssistantContainerResult>("InvokeSavePaymentSummaryProcess", companyFile, employeePaymentSummaries,false);
        }

        bool CanRunNewStack(IEnumerable<IEmployeePaymentSummary> employeePaymentSummaries)
        {
            return employeePaymentSummaries != null && employeePaymentSummaries.All(x => x.IsNew);
        }
    }

    /// <summary>
    /// Carries the outcome of the batch save. The constructor sets both sequences to empty, so they
    /// are never null unless a setter assigns null. SavePaymentSummaryEmployeeData reads only
    /// EmployeePaymentSummarySessionId.
    /// </summary>
    [Serializable]
    public class PaymentSummaryAssistantContainerResult
    {
        public PaymentSummaryAssistantContainerResult()
        {
            ValidationResults = Enumerable.Empty<IValidationResult>();
            EmployeePaymentSummaries = Enumerable.Empty<IEmployeePaymentSummary>();
        }
        public int EmployeePaymentSummarySessionId { get; set; }
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public IEnumerable<IEmployeePaymentSummary> EmployeePaymentSummaries { get; set; }
    }
}
