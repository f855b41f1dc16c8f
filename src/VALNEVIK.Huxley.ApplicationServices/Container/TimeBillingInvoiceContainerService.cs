/*
 * Application service that turns activity slips into a billing transaction for a customer.
 * GetFilteredList loads a container and fills it with work-in-progress and completed slip
 * summaries for the given customer, provider, job and scope flags. PerformProcessing first writes
 * calculated adjustments back to the chosen slips. It then builds an activity slip transaction
 * with one line per slip to invoice and keeps that transaction in a field. The ProcessContainer
 * overloads run processing and hand the stored transaction to the caller, so the field is state
 * shared between the two.
 */
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.AsyncServices;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.SystemRuleEngine.Services;
using VALNEVIK.Huxley.Services.API.TimeBilling.Exceptions;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [EndpointContract(typeof(ITimeBillingInvoiceContainerService))]
    [RegisterProfiledType(typeof(ITimeBillingInvoiceContainerService))]
    public class TimeBillingInvoiceContainerService : ObjectContainerProcessServiceBase<TimeBillingInvoiceContainer, ITimeBillingInvoiceContainer>, ITimeBillingInvoiceContainerService
    {
        private IPresentationTimeBillingService _presentationTimeBillingService;
        private ISAPIActivitySlipService _activitySlipService;
        private ISAPIActivitySlipTransactionService _activitySlipTransactionService;
        /// <summary>
        /// Set only at the end of PerformProcessing and read by the ProcessContainer overloads; it
        /// holds the transaction built by the most recent processing on this instance.
        /// </summary>
        private IActivitySlipTransaction _activityTransaction;

        public TimeBillingInvoiceContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Each service property creates its service through CreateService on first access and
        /// caches it for later calls on this instance.
        /// </summary>
        private IPresentationTimeBillingService PresentationTimeBillingService
        {
            get
            {
                if (_presentationTimeBillingService == null)
                {
                    _presentationTimeBillingService = CreateService<IPresentationTimeBillingService>();
                }
                return _presentationTimeBillingService;
            }
        }
        private ISAPIActivitySlipService ActivitySlipService
        {
            get
            {
                if (_activitySlipService == null)
                {
                    _activitySlipService = CreateService<ISAPIActivitySlipService>();
                }
                return _activitySlipService;
            }
        }
        private ISAPIActivitySlipTransactionService ActivitySlipTransactionService
        {
            get
            {
                if (_activitySlipTransactionService == null)
                {
                    _activitySlipTransactionService = CreateService<ISAPIActivitySlipTransactionService>();
                }
                return _activitySlipTransactionService;
            }
        }
        /// <summary>
        /// Loads lookup values for shipping methods and sales invoice layout types into the
        /// composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<TimeBillingInvoiceContainer> composite)
        {
            SetLookupValues(composite, SetType.ShippingMethod);
            SetLookupValues(composite, SetType.SalesInvoiceLayoutSalesInvoiceType);
        }
        public ICompositeObject<ITimeBillingInvoiceContainer> GetFilteredList(IEnumerable<IObjectSetVersion> objectSetVersions, int customerId, int? providerCardId, int? jobId, bool allJobs, bool allEmployees)
        {
            // Returns null when no composite is available or its container is not a
            // TimeBillingInvoiceContainer. Otherwise both slip lists are replaced with fresh
            // queries that use the same filters.
            var container = GetCompositeObject(objectSetVersions);

            if (container == null)
            {
                return null;
            }

            var timeBillingInvoiceContainer = container.ObjectContainer as TimeBillingInvoiceContainer;

            if (timeBillingInvoiceContainer == null)
            {
                return null;
            }

            timeBillingInvoiceContainer.WorkInProgressActivitySlips = PresentationTimeBillingService.GetWorkProgActivitySlipSummary(customerId, providerCardId, jobId, allJobs, allEmployees);
            timeBillingInvoiceContainer.CompletedActivitySlips = PresentationTimeBillingService.GetCompletedActivitySlipSummary(customerId, providerCardId, jobId, allJobs, allEmployees);

            return container;
        }
        /// <summary>
        /// Works in two phases: first it writes back adjustments for slips whose calculated count
        /// is non-zero, then it builds the transaction. The result sequence it returns is empty.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
            IValidationContext context,
            ITimeBillingInvoiceContainer container,
            bool ignoreWarnings)
        {
            var activitySlipToSave = new List<IActivitySlip>();// This list will hold all the activity slips which when saved after adjustment

            // Slips whose calculated adjustment count is zero are skipped, even if a calculated
            // amount is set.
            foreach (var x in container.ActivitySlipsToSave.Where(x => x.CalculatedAdjustmentCount != decimal.Zero))
            {
                var item = ActivitySlipService.GetItemById(x.ActivitySlip.Id);
                if (item != null)
                {
                    // In both branches the stored count and amount are rounded to two places
                    // before the calculated value is added. Example: a stored count of 1.237 plus
                    // a calculated 0.5 becomes 1.24 + 0.5 = 1.74.
                    if (container.WorkinDollar)
                    {
                        item.AdjustmentAmount = decimal.Round(item.AdjustmentAmount, 2) + x.CalculatedAdjustmentAmount;
                        item.AdjustmentCount = decimal.Round(item.AdjustmentCount, 2) + x.CalculatedAdjustmentCount;
                    }
                    else
                    {
                        item.AdjustmentCount = decimal.Round(item.AdjustmentCount, 2) + x.CalculatedAdjustmentCount;
                        item.AdjustmentAmount = decimal.Round(item.AdjustmentAmount, 2) + x.CalculatedAdjustmentAmount;
                    }

                    // The already-billed figures are set to zero once the adjustment has been
                    // applied.
                    item.AlreadyBilledCount = decimal.Zero;
                    item.AlreadyBilledAmount = decimal.Zero;
                }

                activitySlipToSave.Add(item);
            }
            // All adjusted slips are written in one call, before the transaction is built.
            ActivitySlipService.UpdateItems(activitySlipToSave);

            var results = Enumerable.Empty<IValidationResult>();//To pass on the validation results back to client

            var activitySlipsToInvoice = container.ActivitySlipsToInvoice;
            IEnumerable<ITimeBillingInvoiceActivitySlipsContainer> orderedActivitySlipToInvoice;
            // With CheckJob the slips are sorted by JobId, so lines come out grouped by job and
            // the first slip used below has the lowest job id. Otherwise the caller's order is
            // kept.
            if (container.CheckJob)
            {
                orderedActivitySlipToInvoice = from x in activitySlipsToInvoice
                                               orderby x.ActivitySlip.JobId
                                               select x;
            }
            else
            {
                orderedActivitySlipToInvoice = activitySlipsToInvoice;
            }

            // A new transaction is created on every run, so an empty list of slips to invoice
            // yields a transaction with no lines and with no customer or date set here.
            var activityTransaction = ActivitySlipTransactionService.GetNewItem();
            if (orderedActivitySlipToInvoice != null)
            {

                foreach (var x in orderedActivitySlipToInvoice)
                {
                    // Each line is built from the slip id, the dollar amount to bill and the
                    // temporary unit count.
                    var line = (ActivitySlipTransactionService as IActivitySlipTransactionService).GetNewLine(x.ActivitySlip.Id, x.BillInDollar, x.TemporaryUnit);
                    activityTransaction.Lines.Add(line);
                }

                // Set customerId and SalesInvoiceDate with first activity slip date
                var firstActivitySlip = orderedActivitySlipToInvoice.FirstOrDefault();
                // Customer and date come from this one slip; the other slips are not compared
                // against them.
                if (firstActivitySlip != null)
                {
                    activityTransaction.CustomerId = firstActivitySlip.ActivitySlip.CustomerId;
                    activityTransaction.ActivitySlipTransactionDate = firstActivitySlip.ActivitySlip.Date;
                }
            }
            _activityTransaction = activityTransaction;

            return results;
        }
        /// <summary>
        /// Hands back whatever _activityTransaction holds after processing, without reporting
        /// whether processing succeeded.
        /// </summary>
        public void ProcessContainer(ITimeBillingInvoiceContainer container, out IActivitySlipTransaction activitySlipTransaction)
        {
            ProcessContainer(container);
            activitySlipTransaction = _activityTransaction;

        }
        /// <summary>
        /// On success, returns true along with the stored transaction. On failure, the transaction
        /// is null and results carries the validation results from the base processing.
        /// </summary>
        public bool ProcessContainer(ITimeBillingInvoiceContainer container, out IEnumerable<IValidationResult> results, out IActivitySlipTransaction activitySlipTransaction)
        {
            if (base.ProcessContainer(container, out results))
            {
                activitySlipTransaction = _activityTransaction;
                return true;
            }

            activitySlipTransaction = null;
            return false;
        }
    }
}
