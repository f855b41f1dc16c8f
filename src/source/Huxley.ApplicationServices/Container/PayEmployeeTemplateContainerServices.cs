/*
 * Loads and saves employee payment templates and copies template pay allocations onto employee
 * records. Loading by id puts into one container the template, the employee's wages expense
 * account, the card addresses, a new payment event built from the template, and the pay run's
 * dates and period count. Processing validates the template, stops on errors or on warnings that
 * are not ignored, then updates the template and commits the session. Allocation updates and the
 * recap-based withholding preview run outside that flow; the allocation update uses the shared
 * audit notifier and flushes it after the employee is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.ApplicationServices.CloudQueue;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.ApplicationServices;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory;
using VALNEVIK.Huxley.ServiceModel;
using Card = VALNEVIK.Huxley.BusinessLayer.Entities.Card;
using CachedAuditHistoryNotifier = VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory.CachedAuditHistoryNotifier;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Services.API.AuditHistory;
using System.Diagnostics;


namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Service Object Container responsible for fetching and manipulating Pay Employee Templates
    /// </summary>
    [RegisterProfiledType(typeof(IPayEmployeeTemplateContainerService), ProductCode.VALNEVIKPlatform,
         ComplianceRegion._All)]
    [EndpointContract(typeof(IPayEmployeeTemplateContainerService))]
    public class PayEmployeeTemplateContainerService :
        ObjectContainerBusinessServiceBase<PayEmployeeTemplateContainer, IPayEmployeeTemplateContainer>,
        IPayEmployeeTemplateContainerService
    {
        #region Construction

        /// <summary>
        /// Passed to the card service created in UpdateEmployeePaymentDetails and flushed there
        /// after the update.
        /// </summary>
        private ICachedAuditHistoryNotifier _auditHistoryNotifier;

        /// <summary>
        /// Creates a(n) <see cref="PayEmployeeTemplateContainerService"/> for specified company file.
        /// </summary>
        /// <param name="cf">Class representing connection information.</param>
        public PayEmployeeTemplateContainerService(ICompanyFile cf) : base(cf)
        {
            // Builds the notifier from this company file and an audit notification queue service
            // created through the company file's application.
            _auditHistoryNotifier = new CachedAuditHistoryNotifier(cf, cf.Application.CreateService<IAuditNotificationQueueService>(cf));
        }

        /// <summary>
        /// Creates a(n) <see cref="PayEmployeeTemplateContainerService"/> for specified company file.
        /// </summary>
        /// <param name="cf">Class representing connection information.</param>
        /// <param name="auditHistoryNotifier">An instance of cached audit history notifier</param>
        public PayEmployeeTemplateContainerService(ICompanyFile cf, ICachedAuditHistoryNotifier auditHistoryNotifier) : base(cf)
        {
            // Uses the supplied notifier as given, which lets callers share or replace it.
            _auditHistoryNotifier = auditHistoryNotifier;
        }

        #endregion

        #region Overrides

        protected override void SetupCompositeObject(
            CompositeObjectBase<PayEmployeeTemplateContainer> composite)
        {
            // Base setup runs first; the later calls add preferences, settings, accounting
            // properties, template state reference values and employee state lookup values.
            base.SetupCompositeObject(composite);           

            SetUserPreferences(composite);
            SetCompanySettings(composite);
            SetCompanyPreferences(composite);
            SetAccountingProperties(composite);

            SetReferenceValues(composite, SetType.EmployeePaymentTemplateStates);
            SetLookupValues(composite, SetType.EmployeeStates);
        }

        /// <summary>
        /// If no template exists for the id, the method returns after the base setup and every
        /// other field keeps its default, such as the empty Addresses dictionary and default
        /// DateTime values.
        /// </summary>
        protected override void SetupContainerObjectById(PayEmployeeTemplateContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            container.EmployeePaymentTemplate = EmployeePaymentTemplateService.GetItemById(id);

            if (container.EmployeePaymentTemplate == null)
                return;

            var employeeId = container.EmployeePaymentTemplate.EmployeeId;

            var employeePayrollDetails = EmployeePayrollDetailsService.GetEmployeePayrollDetailsByEmployee(employeeId);

            // Missing payroll details leave WagesExpenseAccountId null, and a missing card leaves
            // Addresses as the empty dictionary made by the container constructor.
            if (employeePayrollDetails != null)
                container.WagesExpenseAccountId = employeePayrollDetails.WagesExpenseAccountId;

            var card = CardService.GetItemById(employeeId);

            if (card != null)
                container.Addresses = card.Addresses;

            // Builds a payment event from the loaded template and stores it on the container for
            // the withholding preview.
            container.EmployeePaymentEventForTemplate = EmployeePaymentEventService.GetNewItem(container.EmployeePaymentTemplate);

            var payrun = PayRunService.GetItemById(container.EmployeePaymentTemplate.PayRunId);

            if(payrun != null)
            {
                container.PaymentDate = payrun.PaymentDate;
                container.PayPeriodStart = payrun.PayPeriodStart;
                container.PayPeriodEnd = payrun.PayPeriodEnd;
                // The period count adds advance leave periods to standard periods; for example, 1
                // standard period with 2 in advance gives 3.
                container.NumberOfPayPeriods = payrun.LeaveInAdvancePeriod + payrun.StandardPayPeriod;
            }
        }

        #endregion

        #region Utility

        private IEmployeePaymentTemplateService _employeePaymentTemplateService;
        private IEmployeePaymentTemplateService EmployeePaymentTemplateService
        {
            get { return _employeePaymentTemplateService ?? (_employeePaymentTemplateService = CreateService<IEmployeePaymentTemplateService>()); }
        }

        private IEmployeePaymentEventService _employeePaymentEventService;
        private IEmployeePaymentEventService EmployeePaymentEventService
        {
            get { return _employeePaymentEventService ?? (_employeePaymentEventService = CreateService<IEmployeePaymentEventService>()); }
        }

        private IEmployeePayrollDetailsService _employeePayrollDetailsService;
        private IEmployeePayrollDetailsService EmployeePayrollDetailsService
        {
            get { return _employeePayrollDetailsService ?? (_employeePayrollDetailsService = CreateService<IEmployeePayrollDetailsService>()); }
        }

        private ICardService _cardService;
        private ICardService CardService
        {
            get { return _cardService ?? (_cardService = CreateService<ICardService>()); }
        }

        private IPayRunService _payRunService;

        private IPayRunService PayRunService
        {
            get { return _payRunService ?? (_payRunService = CreateService<IPayRunService>()); }
        }

        #endregion

        #region Process

        /// <summary>
        /// Rejects a container without a template before processing starts, with an
        /// ArgumentException that names the container parameter.
        /// </summary>
        protected override void PreValidateContainer(IPayEmployeeTemplateContainer container)
        {
            if (container.EmployeePaymentTemplate == null)
                throw new ArgumentException("You must provide an PayEmployeeTemplate to process", nameof(container));
        }

        /// <summary>
        /// Validation errors always stop processing, and warnings stop it unless ignoreWarnings is
        /// true. When processing continues, the returned results come from the update call, not
        /// from validation, so ignored warnings are not returned.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
            IValidationContext context, IPayEmployeeTemplateContainer container, bool ignoreWarnings)
        {
            var template = container.EmployeePaymentTemplate;

            // A null template gives no results and makes no changes.
            if (template == null)
                return Enumerable.Empty<IValidationResult>();

            IEmployeePaymentTemplate returnedTemplate;
            IEnumerable<IValidationResult> result = this.ValidateObject<IEmployeePaymentTemplate>(template, session, context);

            if (result.Any(x => x.Severity == Severity.Error))
                return result;

            if (!ignoreWarnings)
            {
                if (result.Any(x => x.Severity == Severity.Warning))
                    return result;
            }

            // Updates the template through the SAPI template service, then commits the session's
            // pending changes.
            result = this.UpdateServiceObject<ISAPIEmployeePaymentTemplateService, IEmployeePaymentTemplate>(template, out returnedTemplate);

            session.SubmitChanges();

            return result;
        }

        #endregion

        #region Update employee pay allocations

        /// <summary>
        /// Sets the employee's pay method and rewrites the three fixed allocation slots, keyed 1 to
        /// 3, from the given template allocations. The card service is created with the shared
        /// audit notifier, and the notification is sent after UpdateItem saves the employee.
        /// </summary>
        public void UpdateEmployeePaymentDetails(int employeeId, PayMethod payMethod, IDictionary<int, IEmployeePaymentTemplateAllocation> employeePaymentTemplateAllocations)
        {
            //Service to update employee record
            var employeeService = CompanyFile.Application.CreateService<ISAPICardService>(CompanyFile, _auditHistoryNotifier);
            var employee = employeeService.GetItemById(employeeId) as IEmployee;

            // A missing card and a card that is not an employee both end here, because the as cast
            // gives null for a non-employee.
            if (employee == null)
                throw new HuxleyDataNotFoundException();

            employee.PaymentMethod = payMethod;

            //Allocations must be exactly 3. Allocation types are fixed and pre-determined, so we need to update all of them.
            for (var i = 1; i <= 3; i++) // Cash, Bank, Cheque
            {
                // A key present in the input updates that slot, reusing the employee's existing
                // allocation or a new one, and an absent key removes the slot. For example, input
                // keys 1 and 3 update slots 1 and 3 and remove slot 2; keys outside 1 to 3 are
                // ignored.
                if (employeePaymentTemplateAllocations.ContainsKey(i))
                {
                    //Mapping may be done via AutoMapper, but this is the only instance where a mapper would be used.
                    //Hence the static method to mapping instead of Mapper or Instance initialization.
                    var payAllocation = employee.PayAllocations.ContainsKey(i)
                        ? employee.PayAllocations[i]
                        : employeeService.GetNewEmployeePayAllocation();

                    CopyAllocationValues(payAllocation, employeePaymentTemplateAllocations[i]);
                    // Writing back by index adds the slot when the allocation was newly created.
                    employee.PayAllocations[i] = payAllocation;
                }
                else employee.PayAllocations.Remove(i); //When there are allocations which are removed.
            }

            employeeService.UpdateItem(employee);
            // Flushes the notifier only after UpdateItem returns; if the update throws, this call
            // is skipped.
            _auditHistoryNotifier.SendCachedAuditHistoryNotification();
        }

        /// <summary>
        /// Copies the amount, the type and four banking fields onto the target's existing
        /// BankingDetails object, so both allocations must have non-null BankingDetails.
        /// </summary>
        private static void CopyAllocationValues(IEmployeePayAllocation payAllocation, IEmployeePaymentTemplateAllocation templateAllocation)
        {
            payAllocation.AllocationAmount = templateAllocation.AllocationAmount;
            payAllocation.AllocationType = templateAllocation.AllocationType;
            payAllocation.BankingDetails.AccountName = templateAllocation.BankingDetails.AccountName;
            payAllocation.BankingDetails.ABAAccountNumber = templateAllocation.BankingDetails.ABAAccountNumber;
            payAllocation.BankingDetails.AccountNumber = templateAllocation.BankingDetails.AccountNumber;
            payAllocation.BankingDetails.BankNumber = templateAllocation.BankingDetails.BankNumber;
        }

        #endregion

        #region Calculate Withholding

        /// <summary>
        /// Runs the recap with warnings ignored and returns only the journal transaction from its
        /// result.
        /// </summary>
        public IJournalTransaction GetEmployeePaymentJournalTransaction(IPayEmployeeTemplateContainer container)
        {
            var result = RunRecapInNewStack(CompanyFile, container, ignoreWarnings: true);
            return result.JournalTransaction;
        }
        

        /// <summary>
        /// Carries the recap output; only the journal transaction is exposed.
        /// </summary>
        public class RecapResult
        {
			public IJournalTransaction JournalTransaction { get; set; }
        }

        /// <summary>
        /// Hands the operation name InvokeRecapProcess, the company file, the container and the
        /// warning flag to RunNewStack.Execute, and returns its result typed as RecapResult.
        /// </summary>
        public RecapResult RunRecapInNewStack(ICompanyFile companyFile, IPayEmployeeTemplateContainer container,
            bool ignoreWarnings)
        {
            return Services.ARLiveBridge.RunNewStack.Execute<RecapResult>("InvokeRecapProcess", companyFile, container, ignoreWarnings);
        }

        #endregion
    }
}
