/*
 * Pays superannuation: it loads a pay-super container for a new or existing event, validates and
 * saves it, builds reversals, and passes on payment authorisation, status checks and employee
 * registration sync. Every piece of real work is handed to a named operation run through
 * RunNewStack with the company file, so this class mainly shapes the inputs and copies results
 * back. Saving works on a cloned container in two steps: employee registrations first for events
 * that are not reversals, then the event itself. The resulting batch payment is copied onto the
 * caller's container, and ProcessContainerWithReset and
 * CopyPaySuperContainerToManagePaymentsContainer rely on it being there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.Dynamic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.BusinessLayer.Filters;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Constants;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.MApp.Container;
using VALNEVIK.Huxley.API.MApp.Projections;
using VALNEVIK.Huxley.API.MApp.Results;
using VALNEVIK.Huxley.API.MManage.Container;
using VALNEVIK.Huxley.API.MSuper;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.ApplicationServices;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU.Overview;
using VALNEVIK.Huxley.API.LogicContracts;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.ApplicationServices.Utilities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.Core.Property;
using VALNEVIK.Huxley.CrossCutting.Reporting.Payroll.PaymentsSummary;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Logic.Payroll.VALNEVIKAus;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ServiceModel.Operation;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.Extensions.MSuper;
using VALNEVIK.Huxley.Services.MApp;
using VALNEVIK.Huxley.Services.VALNEVIKEntities;
using VALNEVIK.Huxley.Services.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered against IPaySuperannuationContainerService for the Accounting product in both
    /// compliance regions, and exposed as an endpoint of the same contract.
    /// </summary>
    [RegisterProfiledType(typeof(IPaySuperannuationContainerService), ProductCode.Accounting, ComplianceRegion.Both)]
    [EndpointContract(typeof(IPaySuperannuationContainerService))]
    public class PaySuperannuationContainerService
        : ObjectContainerBusinessServiceBase
            <PaySuperannuationContainer,
                IPaySuperannuationContainer>, IPaySuperannuationContainerService
    {
        public PaySuperannuationContainerService(ICompanyFile cf)
            : base(cf)
        {

        }

        /// <summary>
        /// Base setup runs first. It is followed by the default accounts and the reference and
        /// lookup sets for payment methods, consolidation worker types, calculation basis, event
        /// pay frequencies and funds.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PaySuperannuationContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetDefaultAccounts(composite);
            SetReferenceValues(composite, SetType.PaymentMethodType);
            SetLookupValues(composite, SetType.SuperConsolidationWorkerTypes);
            SetLookupValues(composite, SetType.SuperCalculationBasis);
            SetLookupValues(composite, SetType.SuperEventPayFrequencies);
            SetLookupValues(composite, SetType.SuperannuationFunds);
        }

        protected override void SetupContainerObjectById(PaySuperannuationContainer container, int superEventId)
        {
            base.SetupContainerObjectById(container, superEventId);
            // One operation loads the saved event, its summary lines, the next event id and its
            // batch payment, and those four values are then copied onto the container the base
            // class prepared.
            var container2 = RunNewStack.Execute<PaySuperannuationContainerResult>("InvokeLoadSuperSummaryForId",
                CompanyFile,
                superEventId);
            container.PaySuperannuationEvent = container2.PaySuperannuationEvent;
            container.PaySuperannuationSummaryList = container2.PaySuperannuationSummaryList;
            container.NextEventId = container2.NextEventId;
            container.BatchPayment = container2.BatchPayment;
            
            SetupContainer(container);
        }

        public override void SetupContainerObjectNewContainer(PaySuperannuationContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            // A new container takes only the summary list and next event id from the load, so
            // PaySuperannuationEvent and BatchPayment stay as the base setup left them.
            var container2 = RunNewStack.Execute<PaySuperannuationContainerResult>("InvokeLoadSuperSummary", CompanyFile);
            container.PaySuperannuationSummaryList = container2.PaySuperannuationSummaryList;
            container.NextEventId = container2.NextEventId;
            SetupContainer(container);
        }

        /// <summary>
        /// Returns null when nothing loads for the id or the container is not a
        /// PaySuperannuationContainer. Otherwise it turns the loaded event into an unsaved reversal
        /// of itself and returns the same composite.
        /// </summary>
        public ICompositeObject<IPaySuperannuationContainer> GetReversalCompositeObjectById(
            IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null)
            {
                return null;
            }
            
            var container = composite.ObjectContainer as PaySuperannuationContainer;
            if (container == null)
            { 
                return null; 
            }

            // These members are bound at run time through dynamic, so a missing one throws
            // RuntimeBinderException instead of failing to compile. IsNew marks the event as new,
            // while ReversalBusinessEventId keeps the original Id as the link back.
            dynamic summary = container.PaySuperannuationEvent;
            summary.IsNew = true;
            summary.IsReversal = true;
            summary.ReversalBusinessEventId = summary.Id;
            // The memo must be built before EventId is cleared on the next line because it quotes
            // the original EventId. The date uses the company culture's short date pattern ("d").
            summary.Memo = string.Format(Languages.ReversalMemoText, summary.EventId, summary.DateOccurred.ToString(@"d", CompanyFile.Culture.CultureInfo));
            summary.EventId = null;
            foreach (var item in container.PaySuperannuationSummaryList)
            {
                // Each summary amount is negated so the reversal offsets the original. For
                // example, 250.00 becomes -250.00 and -10.00 becomes 10.00.
                item.Amount=-item.Amount; 
            }
            
            return composite;
        }
        protected void SetupContainer(PaySuperannuationContainer container)
        {
        }

        protected override void PreValidateContainer(IPaySuperannuationContainer container)
        {
            // Throws ArgumentException, naming the container parameter, when there is no event.
            // PerformProcessing instead returns an empty result set for the same case.
            if (container.PaySuperannuationEvent == null)
            {
                throw new ArgumentException("You must provide an Pay Superannuation Event to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
            IValidationContext context,
            IPaySuperannuationContainer container, bool ignoreWarnings)
        {
            if (container.PaySuperannuationEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // The save operations receive this clone rather than the caller's container. The only
            // thing written back to the caller's object is BatchPayment at the end.
            var copyContainer = (IPaySuperannuationContainer)ObjectCloner.CloneObject(container);

            PaySuperannuationContainerResult containerResult;

            var paySuperannuationEvent =  copyContainer.PaySuperannuationEvent;

            if (paySuperannuationEvent != null)
            {
                // Events with no ReversedPaySuperannuationEventId save employee registrations
                // first. If any result has Validation severity, those results are returned and the
                // event is not saved; results of lower severity fall through to the event save.
                if (!paySuperannuationEvent.ReversedPaySuperannuationEventId.HasValue)
                {
                    containerResult = RunNewStack.Execute<PaySuperannuationContainerResult>("InvokeSaveEmployeeRegistration",
                        CompanyFile,
                        copyContainer,
                        true);

                    if (containerResult.ValidationResults != null)
                    {
                        if (containerResult.ValidationResults.Any(r => r.Severity == Severity.Validation))
                        {
                            return containerResult.ValidationResults;
                        }
                    }
                }
            }

            // Reached for reversals, and for other events when registration produced no
            // Validation-severity result. The same clone is passed on.
            containerResult = RunNewStack.Execute<PaySuperannuationContainerResult>("InvokeSaveSuperannuationEvent",
                CompanyFile,
                copyContainer,
                true);
            
            // Copied back so the caller's container carries the batch payment, which
            // ProcessContainer reads for PaySuperRecordId.
            container.BatchPayment = containerResult.BatchPayment;
            
            return containerResult.ValidationResults;
        }

        /// <summary>
        /// Wraps the batch payment's id and status as the single entry to refresh and passes on the
        /// same authentication token. BatchPayment must be set, or the first property access throws
        /// NullReferenceException.
        /// </summary>
        public IManagePaymentsContainer CopyPaySuperContainerToManagePaymentsContainer(IPaySuperannuationContainer container)
        {
            var batchPaymentStatus = VALNEVIK.ARLive.Dynamic.ARLiveDynamicType<IBatchPaymentStatusProjection>.NewInstance();
            batchPaymentStatus.BatchPaymentId = container.BatchPayment.BatchPaymentId;
            batchPaymentStatus.Status = container.BatchPayment.BatchPaymentStatus;

            IManagePaymentsContainer managePaymentsContainer = new ManagePaymentsContainer();
            managePaymentsContainer.BatchPaymentIdsToRefresh = new List<IBatchPaymentStatusProjection> { batchPaymentStatus };
            managePaymentsContainer.AuthenticationToken = container.AuthenticationToken;
            return managePaymentsContainer;
        }
        public bool ProcessContainer(IPaySuperannuationContainer container, out IEnumerable<IValidationResult> results,
            out int? updatedId)
        {
            // Runs the base processing, then reports the record id from BatchPayment. When no
            // batch payment is set, updatedId is null and the validity result is still returned.
            var valid = ProcessContainer(container, out results);
            updatedId = container.BatchPayment?.PaySuperRecordId;
            return valid;
        }

        //method that just invokes the recap function in PaySuperAnnuation

        public IJournalTransaction RecapJournalTransaction(IPaySuperannuationContainer container)
        {
            // Without an event there is nothing to recap, so null is returned and the operation is
            // not run.
            if (container.PaySuperannuationEvent == null)
            {
                return null;
            }

            return RunNewStack.Execute<IJournalTransaction>("InvokeRecapForPaySuper",
                CompanyFile,
                container);
        }

        public ISuperBatchPayment AuthorisePayment(ISuperBatchPayment batchPayment)
        {
            return RunNewStack.Execute<ISuperBatchPayment>("InvokeAuthorisePayment",
                CompanyFile,
                batchPayment);
        }

        public ICompositeObject<IPaySuperannuationContainer> ProcessContainerWithReset(
            IPaySuperannuationContainer container, IEnumerable<IObjectSetVersion> clientCacheState,
            out IEnumerable<IValidationResult> results)
        {
            // The updated id is discarded. On failure this returns null, with the validation
            // results still placed in results.
            if (!ProcessContainer(container, out results, out int? _))
            {
                return null;
            }

            // Builds a fresh composite from the client's cache state and resets it as a new
            // container. The just-saved batch payment is then carried onto it so it survives the
            // reset.
            var composite = GetCompositeObject(clientCacheState);
            if (composite == null)
            {
                return null;
            }

            var cont = (PaySuperannuationContainer)composite.ObjectContainer;
            SetupContainerObjectNewContainer(cont);
            cont.BatchPayment = container.BatchPayment;
            return composite;
        }

        //call service to get result of check and update RegistrationStatus API
        public LiveSuperServiceRegisterStatus CheckAndUpdateLiveSuperRegistrationStatus()
        {
            // Returns only the status value and drops the rest of the operation's result.
            return RunNewStack.Execute<ILiveServiceRegisterStatus>("InvokeCheckAndUpdateLiveSuperRegistrationStatus",
                CompanyFile).LiveSuperServiceRegisterStatus;
        }

        //method to call CheckAndUpdateSuperServiceAvailabilityStatus of service
        public LiveSuperServiceAvailabilityStatus CheckAvailabilityOfSuperService()
        {
            return RunNewStack.Execute<ISuperServiceAvailabilityStatus>("InvokeCheckAndUpdateSuperServiceAvailabilityStatus",
                CompanyFile).LiveSuperServiceAvailabilityStatus;
        }

        public void GetSuperServiceBatchValidationError(IGetBatchValidationContainer containerToFetchValidation)
        {
            // The operation's return value is discarded, so this method gives the caller nothing
            // back directly.
            RunNewStack.Execute<IGetBatchValidationContainer>(
                "InvokeGetSuperServiceBatchValidationError",
                CompanyFile,
                containerToFetchValidation);
        }

        public EmployeePaySuperSyncResult SyncEmployeeRegistration(int cardId, string authenticationToken)
        {
            // Each call checks the live service status again. Any status other than Registered
            // returns Skipped without attempting the sync.
            if (GetLiveSuperRegistrationStatus() != LiveSuperServiceRegisterStatus.Registered)
            {
                return EmployeePaySuperSyncResult.Skipped();
            }

            return InvokeEmployeeRegistrationSync(cardId, authenticationToken);
        }

        /// <summary>
        /// Both steps are virtual so a subclass can replace the status check or the sync call while
        /// keeping the gating in SyncEmployeeRegistration.
        /// </summary>
        protected virtual LiveSuperServiceRegisterStatus GetLiveSuperRegistrationStatus()
        {
            return CheckAndUpdateLiveSuperRegistrationStatus();
        }

        protected virtual EmployeePaySuperSyncResult InvokeEmployeeRegistrationSync(int cardId, string authenticationToken)
        {
            return RunNewStack.Execute<EmployeePaySuperSyncResult>("InvokeSyncEmployeeRegistration",
                CompanyFile,
                cardId,
                authenticationToken);
        }
    }
}
