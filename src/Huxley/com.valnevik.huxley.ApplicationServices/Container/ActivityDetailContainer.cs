/*
 * Loads an activity together with its time-billing registers across a span of fiscal years, and
 * saves them back. GetContainerObject and GetNewContainerObject each fetch or create the activity,
 * then share GetTimeBillingTaskRegisters to collect registers. That method also fills the
 * single-year slots only when the list lacks that year. PerformProcessing saves the activity
 * first, then every register stamped with the saved activity id. That id is kept in
 * _savedActivityId, which the ProcessContainer overload reads after the base ProcessContainer call
 * returns, so both run on the same service instance.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Carries the activity, its register list, and two single-year register slots between the
    /// service and its callers.
    /// </summary>
    [Serializable]
    public class ActivityDetailContainer : API.IActivityDetailContainer
    {
        /// <summary>
        /// Set by the service only when the fetched list has no entry for that year. Otherwise it
        /// is left unset.
        /// </summary>
        public ITimeBillingTaskRegisters CurrentYearTimeBillingTaskRegisters { get; internal set; }
        public ITimeBillingTaskRegisters PreviousYearTimeBillingTaskRegisters { get; internal set; }
        public IActivity Activity { get; set; }
        /// <summary>
        /// When true, PerformProcessing deletes all stored registers for the activity. It then
        /// rebuilds them from freshly fetched registers, overwritten with the values in
        /// TimeBillingTaskRegistersList.
        /// </summary>
        public bool IsDeleteRegisters { get; set; }
        public IEnumerable<ITimeBillingTaskRegisters> TimeBillingTaskRegistersList { get; set; }
        public string UnitDescription { get; set; }
    }

    [RegisterProfiledType(typeof (API.IActivityDetailContainerService))]
    [EndpointContract(typeof (API.IActivityDetailContainerService))]
    public class ActivityDetailContainerService : ObjectContainerBusinessServiceBase<ActivityDetailContainer, API.IActivityDetailContainer>, API.IActivityDetailContainerService
    {
        /// <summary>
        /// Each service below is created on first use and reused for the life of this service
        /// instance.
        /// </summary>
        private ISAPITimeBillingTaskRegistersService _timeBillingTaskRegistersService;

        private ISAPITimeBillingTaskRegistersService TimeBillingTaskRegistersService => _timeBillingTaskRegistersService ?? (_timeBillingTaskRegistersService = CreateService<ISAPITimeBillingTaskRegistersService>());

        private ISAPIAccountingPropertiesService _accountingPropertiesService;
        public ISAPIAccountingPropertiesService AccountingPropertiesService => _accountingPropertiesService ?? (_accountingPropertiesService = CreateService<ISAPIAccountingPropertiesService>());

        private ISAPIActivityService _activityService;
        /// <summary>
        /// Id of the activity last saved by PerformProcessing. It is written only after the
        /// activity update has passed without errors.
        /// </summary>
        private int _savedActivityId;

        private ISAPIActivityService ActivityService => _activityService ?? (_activityService = CreateService<ISAPIActivityService>());

        public ActivityDetailContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<ActivityDetailContainer> composite)
        {
            SetLookupValues(composite, SetType.Unit);
            SetLookupValues(composite, SetType.BillingRateType);
            SetAccountingProperties(composite);
        }

        /// <summary>
        /// Returns null when no composite exists for the given object set versions. The id is used
        /// both as the activity id and as the time-billing task id for the register queries.
        /// </summary>
        public ICompositeObject<API.IActivityDetailContainer> GetContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id, int currentYearIndex, int previousYearIndex)
        {
            ICompositeObject<API.IActivityDetailContainer> composite = GetCompositeObject(objectSetVersions);

            if (composite == null)
                return null;

            var container = (ActivityDetailContainer)composite.ObjectContainer;

            container.Activity = ((IBusinessObjectService<IActivity>)ActivityService).GetItemById(id);
            GetTimeBillingTaskRegisters(container, id, currentYearIndex, previousYearIndex);
            return composite;
        }

        /// <summary>
        /// Example: with CurrentFiscalYear 20, registers are queried from 15 to 21. With
        /// currentYearIndex 0 and previousYearIndex -1, the single-year checks look for years 20
        /// and 19.
        /// </summary>
        private void GetTimeBillingTaskRegisters(ActivityDetailContainer container, int id, int currentYearIndex, int previousYearIndex)
        {
            var accountingProperties = (AccountingPropertiesService).GetAccountingProperties();
            int yearFrom = accountingProperties.CurrentFiscalYear - 5;
            int yearTo = accountingProperties.CurrentFiscalYear + 1;

            List<ITimeBillingTaskRegisters> timeBillingTaskRegistersList = TimeBillingTaskRegistersService.GetRegistersByTimeBillingTaskandYear(id, yearFrom, yearTo).ToList();
            int currentYear = accountingProperties.CurrentFiscalYear + currentYearIndex;
            // A keyed fetch happens only when the year is missing from the list, so a year already
            // present leaves this slot unset.
            if (!timeBillingTaskRegistersList.Any(l => l.Year == currentYear))
            {
                TimeBillingTaskRegistersKey key = new TimeBillingTaskRegistersKey(currentYear, id);
                container.CurrentYearTimeBillingTaskRegisters = TimeBillingTaskRegistersService.GetItemByKey(key);
            }

            int prevYear = accountingProperties.CurrentFiscalYear + previousYearIndex;
            if (!timeBillingTaskRegistersList.Any(l => l.Year == prevYear))
            {
                var key = new TimeBillingTaskRegistersKey(prevYear, id);
                container.PreviousYearTimeBillingTaskRegisters = TimeBillingTaskRegistersService.GetItemByKey(key);
            }

            container.TimeBillingTaskRegistersList = timeBillingTaskRegistersList;
        }

        /// <summary>
        /// The new activity has no id yet, so the register lookups use task id 0.
        /// </summary>
        public ICompositeObject<API.IActivityDetailContainer> GetNewContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int currentYearIndex, int previousYearIndex)
        {
            ICompositeObject<API.IActivityDetailContainer> composite = GetCompositeObject(objectSetVersions);

            if (composite == null)
                return null;

            var container = (ActivityDetailContainer)composite.ObjectContainer;

            container.Activity = ((IBusinessObjectService<IActivity>)ActivityService).GetNewItem();
            GetTimeBillingTaskRegisters(container, 0, currentYearIndex, previousYearIndex);
            
            return composite;
        }

        /// <summary>
        /// Rejects a container without an activity, since PerformProcessing dereferences Activity
        /// unconditionally.
        /// </summary>
        protected override void PreValidateContainer(API.IActivityDetailContainer container)
        {
            if (container.Activity == null)
				throw new ArgumentException("You must provide an Activity to process", "container");
        }

        /// <summary>
        /// updatedId comes from the field that PerformProcessing sets. It is read after the base
        /// processing returns.
        /// </summary>
        public bool ProcessContainer(API.IActivityDetailContainer container, out IEnumerable<IValidationResult> results, out int updatedId)
        {
            bool performed = ProcessContainer(container, out results);
            updatedId = _savedActivityId;

            return performed;
        }

        /// <summary>
        /// Builds the list of registers to save first. The activity is then adjusted and saved, and
        /// each register is saved after it. The first register with an error result stops the loop.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, Services.API.Validation.IValidationContext context, API.IActivityDetailContainer container, bool ignoreWarnings)
        {
            var timeBillingTaskRegistersList = new List<ITimeBillingTaskRegisters>();

            if (container.IsDeleteRegisters)
            {
                var activity = (container.Activity);
                // Every stored register for the activity is removed before any are rebuilt.
                TimeBillingTaskRegistersService.DeleteRegistersByTimeBillingTask(activity.Id);

                if (activity.Chargeable)
                {
                    // For a non-chargeable activity the list stays empty, so after deletion no
                    // registers are saved again.
                    foreach (var timeBillingTaskRegisters in container.TimeBillingTaskRegistersList)
                    {
                        var key = new TimeBillingTaskRegistersKey(timeBillingTaskRegisters.Year, timeBillingTaskRegisters.TimeBillingTaskId);
                        var registers = TimeBillingTaskRegistersService.GetItemByKey(key);
                        // Values are copied by position: entry i of the updated registers goes
                        // onto entry i of the fetched ones. The fetched registers must therefore
                        // have at least as many entries, or ElementAt throws.
                        int i = 0;
                        foreach (var updated in timeBillingTaskRegisters.Registers)
                        {
                            registers.Registers.ElementAt(i).Units = updated.Units;
                            registers.Registers.ElementAt(i).Sales = updated.Sales;
                            registers.Registers.ElementAt(i).CostOfSales = updated.CostOfSales;
                            i++;
                        }
                        timeBillingTaskRegistersList.Add(registers);
                    }
                }
            }
            else if (container.TimeBillingTaskRegistersList != null)
            {
                // Without deletion, the container's registers are saved as given. A null list
                // means no registers are saved.
                timeBillingTaskRegistersList = container.TimeBillingTaskRegistersList.ToList();
            }


            // A non-chargeable activity keeps no income account or sold tax code.
            if (!container.Activity.Chargeable)
            {
                container.Activity.IncomeAccountId = null;
                container.Activity.SoldTaxCodeId = null;
            }

            // The container's unit description is copied only for the Other unit type, so other
            // types keep the activity's own value.
            if (container.Activity.ActivityUnitType == ActivityUnit.Other)
            {
                container.Activity.UnitDescription = container.UnitDescription;
            }

            IActivity serviceObject;
            var validationResults = UpdateServiceObject<ISAPIActivityService, IActivity>(container.Activity, out serviceObject);

            // Errors stop processing before any register is touched. Warnings alone do not stop
            // it.
            if (validationResults != null && validationResults.Any(r => (r.Severity == Severity.Error)))
            {
                return validationResults;
            }

            // Each register is stamped with the saved activity's id. Registers loaded for a new
            // activity under task id 0 are therefore linked to its real id.
            _savedActivityId = serviceObject.Id;
            foreach (ITimeBillingTaskRegisters timeBillingTaskRegisters in timeBillingTaskRegistersList)
            {
                timeBillingTaskRegisters.TimeBillingTaskId = serviceObject.Id;
                ITimeBillingTaskRegisters savedTimeBillingTaskRegistersTagsObject;
                validationResults = UpdateServiceObject<IIntTimeBillingTaskRegistersService, ITimeBillingTaskRegisters>(timeBillingTaskRegisters, out savedTimeBillingTaskRegistersTagsObject);
                // If this register has errors, the registers before it in the list have already
                // been passed to UpdateServiceObject.
                if (validationResults != null && validationResults.Any(r => (r.Severity == Severity.Error)))
                {
                    return validationResults;
                }
            }
     
            // On success an empty result is returned, so warnings from the updates are not passed
            // back.
            return Enumerable.Empty<IValidationResult>();
        }
    }
}
