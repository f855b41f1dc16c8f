/*
 * Loads and saves a single activity slip with its related activity and wages payroll category. The
 * service fills the container either from an existing slip id or from a new slip plus the next
 * event id. Processing validates the slip and saves it. The slip, activity and payroll services
 * are each created on first use and cached in fields.
 */
#region

using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;

using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Core;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class ActivitySlipContainer : API.IActivitySlipContainer
    {
        public string NextEventId { get; set; }
        public IActivitySlip ActivitySlip { get; set; }
        public ICard ProviderCard { get; set; }
        public IJob Job { get; set; }
        public ICard Customer { get; set; }
        public IActivity Activity { get; set; }
        public IWagesPayrollCategory WagesPayrollCategory { get; set; }
    }

    [RegisterProfiledType(typeof (API.IActivitySlipContainerService))]
    [EndpointContract(typeof (API.IActivitySlipContainerService))]
    public class ActivitySlipContainerService : ObjectContainerBusinessServiceBase<ActivitySlipContainer, API.IActivitySlipContainer>, API.IActivitySlipContainerService
    {
        private IIntActivitySlipService _activitySlipService;
        private IActivityService _activityService;
        private IIntWagesPayrollCategoryService _payrollCategoryService;

        public ActivitySlipContainerService(ICompanyFile cf) : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<ActivitySlipContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetLookupValues(composite, SetType.BillableTime);
            SetLookupValues(composite, SetType.LabourMethod);
        }

        /// <summary>
        /// When the slip is not found, the activity and payroll category stay unset. The activity
        /// is fetched only for a positive ActivityId, and the payroll category only when an hourly
        /// salary category id is present.
        /// </summary>
        protected override void SetupContainerObjectById(ActivitySlipContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            container.ActivitySlip = GetActivitySlipService().GetItemById(id);

            if (container.ActivitySlip != null)
            {
                if (container.ActivitySlip.ActivityId > 0)
                {
                    container.Activity = GetActivityService().GetItemById(container.ActivitySlip.ActivityId);
                }

                if (container.ActivitySlip.HourlySalaryPayrollCategoryId.HasValue)
                {
                    container.WagesPayrollCategory = GetPayrollCategoryService().GetItemById(container.ActivitySlip.HourlySalaryPayrollCategoryId.Value);
                }
            }
        }

        /// <summary>
        /// A new container gets both a fresh slip and the next event id, taken from the same cached
        /// slip service.
        /// </summary>
        public override void SetupContainerObjectNewContainer(ActivitySlipContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            container.ActivitySlip = GetActivitySlipService().GetNewItem();
            container.NextEventId = GetActivitySlipService().GetNextEventId();
        }

        /// <summary>
        /// A null slip returns no results and saves nothing. Validation errors always block the
        /// save, and warnings block it unless ignoreWarnings is true.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, Services.API.Validation.IValidationContext context, API.IActivitySlipContainer container, bool ignoreWarnings)
        {
            var activitySlip = container.ActivitySlip;

            if (activitySlip == null) return Enumerable.Empty<IValidationResult>();

            var validationResult = ValidateObject(activitySlip, session, context);

            if (validationResult.Any(x => x.Severity == Severity.Error)) return validationResult;

            if (!ignoreWarnings)
                if (validationResult.Any(x => x.Severity == Severity.Warning)) return validationResult;

            IActivitySlip serviceObject;
            // The update's own results replace the validation results and are returned as they
            // are.
            validationResult = UpdateServiceObject<IIntActivitySlipService, IActivitySlip>(container.ActivitySlip, out serviceObject);

            // The session is committed directly after the update call.
            session.SubmitChanges();
            return validationResult;
        }

        /// <summary>
        /// The service is created on first call and reused afterwards.
        /// </summary>
        private IIntActivitySlipService GetActivitySlipService()
        {
            return _activitySlipService ?? (_activitySlipService = CreateService<IIntActivitySlipService>());
        }

        private IActivityService GetActivityService()
        {
            return _activityService ?? (_activityService = CreateService<IActivityService>());
        }

        private IIntWagesPayrollCategoryService GetPayrollCategoryService()
        {
            return _payrollCategoryService ?? (_payrollCategoryService = CreateService<IIntWagesPayrollCategoryService>());
        }
    }
}
