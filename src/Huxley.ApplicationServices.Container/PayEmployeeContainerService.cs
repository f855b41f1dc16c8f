/*
 * Loads, saves and reverses employee payment events for the pay employee screen. Composite setup
 * attaches company preferences, default accounts and EmploymentType lookups. Loading by id fetches
 * the event, then fills in its employee card, payroll details, financial editability,
 * reconciliation flag, pay run id, account balance and ETP reason. PerformProcessing validates the
 * event and passes it to the update service. GetReversalCompositeObjectById reuses the normal load
 * and then swaps in a reversal of the event, and GetStpPayRunStatus asks a remote operation only
 * for STP-registered companies. Four services are each created on first use and cached on the
 * instance.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System.Collections.Generic;
    using System.Linq;

    using Services.API.PayrollAU.Services;

    using Core;

    using DataAccessLayer.Data;

    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums.Payroll;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Services.PayrollAU;

    using Presentation.API;

    using Services.API.ARLiveBridge;
    using VALNEVIK.Huxley.Services.API.Core;
    using Services.API.EntityServices;
    using Services.API.Validation;

    using API;

    using Data;

    using BusinessLayer.Framework.Core;

    using ServiceModel;

    /// <summary>
    /// The employee payment event container service.
    /// </summary>
    [RegisterProfiledType(typeof(IPayEmployeeContainerService), ProductCode.Core, ComplianceRegion.None)]
    [EndpointContract(typeof(IPayEmployeeContainerService))]
    public class PayEmployeeContainerService : ObjectContainerBusinessServiceBase<PayEmployeeContainer, IPayEmployeeContainer>, IPayEmployeeContainerService
    {
        /// <summary>
        /// Each field is filled by its accessor below on first use and then reused for the lifetime
        /// of this instance.
        /// </summary>
        private ISAPIEmployeePaymentEventService _employeePaymentService;
        private ISAPICardService _cardService;
        private ISAPIAccountBalanceService _accountBalanceService;
        private ICompanyPreferencesService _companyPreferencesService;

        private ISAPIEmployeePaymentEventService EmployeePaymentService
        {
            get { return _employeePaymentService ?? (_employeePaymentService = CreateService<ISAPIEmployeePaymentEventService>()); }
        }

        private ISAPICardService CardService
        {
            get { return _cardService ?? (_cardService = CreateService<ISAPICardService>()); }
        }

        private ISAPIAccountBalanceService AccountBalanceService
        {
            get { return _accountBalanceService ?? (_accountBalanceService = CreateService<ISAPIAccountBalanceService>()); }
        }

        private ICompanyPreferencesService GetCompanyPreferencesService()
        {
            return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
        }

        ///<summary>Initializes a new instance of the <see cref="PayEmployeeContainerService"/> class. </summary>
        public PayEmployeeContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Setups the composite object parts: company preferences, default accounts and lookup values.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PayEmployeeContainer> composite)
        {
            SetCompanyPreferences(composite);
            SetDefaultAccounts(composite);
            SetLookupValues(composite, SetType.EmploymentType);
        }

        /// <summary>
        /// Sets up a new container object for an existing item.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="id">The Id.</param>
        protected override void SetupContainerObjectById(PayEmployeeContainer container, int id)
        {
            // If no event has this id, the method returns and every other container field stays
            // unset.
            container.EmployeePaymentEvent = EmployeePaymentService.GetItemById(id);
            if (container.EmployeePaymentEvent == null)
            {
                return;
            }

            // Employee and EmployeePayrollDetails are loaded only when the event has a CardId;
            // otherwise both stay unset.
            if (container.EmployeePaymentEvent.CardId.HasValue)
            {
                int? employeeId = container.EmployeePaymentEvent.CardId.Value;
                container.Employee = CardService.GetItemById(employeeId.Value);
                container.EmployeePayrollDetails = CreateService<IEmployeePayrollDetailsService>().GetEmployeePayrollDetailsByEmployee(employeeId.Value);
            }
            container.IsFinancialEditable = EmployeePaymentService.IsFinanciallyEditable(container.EmployeePaymentEvent);

            var presentationService = CreateService<IPresentationService>();
            // The reconciliation check is looked up by business event id, passing the payment
            // event id.
            container.IsJournalTransactionHasReconciled = presentationService.JournalTransactionHasReconciledLineItemByBusinessEventId(id);

            // The pay run lookup runs in its own unit of work, opened with false and disposed
            // afterwards. PayrunId is copied from the first matching pay event; with no match, the
            // event keeps the PayRunId it was loaded with.
            using (var dataSession = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
            {
                var payRunService = CreateService<ISAPIPayRunService>();
                var employeePayEvents = payRunService.GetEmployeePayEventsByPaymentEventId(dataSession, id);
                if (employeePayEvents.Any())
                {
                    container.EmployeePaymentEvent.PayRunId = employeePayEvents.First().PayrunId;
                }
            }

            // The account balance is loaded only when the event names an account.
            if (container.EmployeePaymentEvent.AccountId.HasValue)
            {
                container.AccountBalance = AccountBalanceService.GetItemByAccountId(container.EmployeePaymentEvent.AccountId.Value);
            }

            container.EtpReasonCode = container.EmployeePaymentEvent.EtpReason;
        }

        /// <summary>
        /// The update the object.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <param name="ignoreWarnings">
        /// The ignore warnings.
        /// </param>
        /// <returns>
        /// The validation results.
        /// </returns>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPayEmployeeContainer container, bool ignoreWarnings)
        {
            // Errors always stop processing here. Warnings stop it only when ignoreWarnings is
            // false.
            var validationResults = ValidateObject(container.EmployeePaymentEvent, session, context);

            if (validationResults.Any(r => r.Severity == Severity.Error))
            {
                return validationResults;
            }

            if (!ignoreWarnings)
            {
                if (validationResults.Any(r => r.Severity == Severity.Warning))
                {
                    return validationResults;
                }
            }

            IEmployeePaymentEvent packagedData;
            // The packaged event returned by the update is discarded and only the validation
            // results are returned; this method makes no SubmitChanges call of its own.
            return UpdateServiceObject<ISAPIEmployeePaymentEventService, IEmployeePaymentEvent>(container.EmployeePaymentEvent, out packagedData);
        }

        /// <summary>
        /// Gets the reversal composite object by id.
        /// </summary>
        /// <param name="objectSetVersions">The object set versions.</param>
        /// <param name="id">The id.</param>
        /// <returns>The reversal composite object.</returns>
        public ICompositeObject<IPayEmployeeContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // Reuses the normal load path, so the reversal starts from a fully populated
            // container; a missing event gives null.
            var compositeObject = GetCompositeObjectById(objectSetVersions, id);
            if (compositeObject == null)
            {
                return null;
            }

            // Returns null when the composite's container is not a PayEmployeeContainer.
            var container = compositeObject.ObjectContainer as PayEmployeeContainer;
            if (container == null)
            {
                return null;
            }

            // The loaded event is replaced by its reversal. EventId is cleared so the reversal
            // does not carry the original's id, and NextEventId is taken from the service instead.
            container.EmployeePaymentEvent = EmployeePaymentService.GetReversal(container.EmployeePaymentEvent);
            container.EmployeePaymentEvent.EventId = null;
            container.NextEventId = EmployeePaymentService.GetNextReversalEventId();

            return compositeObject;
        }

        /// <summary>
        /// Gets StpPayRunStatus based on paymentEventId
        /// </summary>
        /// <param name="paymentEventId">The paymentEventId.</param>
        /// <param name="authToken">The auth token</param>
        /// <returns>The StpPayRunStatus.</returns>
        public StpPayRunStatus GetStpPayRunStatus(int paymentEventId, string authToken)
        {
            // NoneYet is returned whenever the company preferences show no STP registration, and
            // the remote call is skipped.
            StpPayRunStatus stpPayRunStatus = StpPayRunStatus.NoneYet;

            var companyPreferences = GetCompanyPreferencesService().GetPreferences();
            if (companyPreferences.IsStpRegistered)
            {
                // Runs the named operation InvokeGetStpPayRunStatus through RunNewStack with the
                // company file, auth token and payment event id, then reads the status from its
                // result.
                var employeePaymentStatus = VALNEVIK.Huxley.Services.ARLiveBridge.RunNewStack.Execute<IEmployeePaymentStatus>("InvokeGetStpPayRunStatus", CompanyFile, authToken, paymentEventId);
                stpPayRunStatus = employeePaymentStatus.StpPayRunStatus;
            }

            return stpPayRunStatus;
        }
    }
}
