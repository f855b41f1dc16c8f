/*
 * Loads a job with its customer card, parent job and job validation rules into a serializable
 * container, and saves an edited job back. The service creates its job and card services on first
 * use and keeps them in fields, so one service instance reuses them across calls. Setup by id
 * fills the container from those services, while setup for a new container asks for a fresh job.
 * Processing validates the job and stops on errors, or on warnings unless they are ignored.
 * Otherwise it updates the job, puts the returned job into the container and submits the session.
 */
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class JobDetailContainer : IJobDetailContainer
    {
        public IJob Job { get; set; }

        /// <summary>
        /// The setter is internal, so only code in this assembly fills it; it stays null when the
        /// job has no customer card id.
        /// </summary>
        public ICard CustomerCard { get; internal set; }

        /// <summary>
        /// Null when the job has no parent job id or when the lookup finds nothing.
        /// </summary>
        public IJob ParentJob { get; internal set; }

        public IList<IBusinessRuleDescriptor> JobValidationRule { get; internal set; }

    }

    [RegisterProfiledType(typeof(IJobDetailContainerService), ProductCode.Accounting, ComplianceRegion.GlobalNonSOX)]
    [EndpointContract(typeof(IJobDetailContainerService))]
    public class JobDetailContainerService : ObjectContainerBusinessServiceBase<JobDetailContainer, IJobDetailContainer>, IJobDetailContainerService
    {
        private ISAPIJobService _jobService;
        private ISAPICardService _cardService;

        public JobDetailContainerService(ICompanyFile cf) : base(cf) { }

        #region Setup Methods
        /// <summary>
        /// Base setup runs first, then user preferences, then the charge type and non-customer
        /// account type lookup sets.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<JobDetailContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetLookupValues(composite, SetType.ChargeType);
            SetLookupValues(composite, SetType.NonCustomerAccountType);

        }

        protected override void SetupContainerObjectById(JobDetailContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            container.Job = GetJobService().GetItemById(id);

            // When no job matches the id, the method returns here, so CustomerCard, ParentJob and
            // JobValidationRule stay unset.
            if (container.Job == null)
            {
                return;
            }

            if (container.Job.CustomerCardId != null)
            {
                container.CustomerCard = GetCardService().GetItemById(container.Job.CustomerCardId.Value);
            }

            if (container.Job.ParentJobId != null)
            {
                container.ParentJob = GetJobService().GetItemById(container.Job.ParentJobId.Value);
            }

            // ToList turns the rule sequence into a concrete list, so the container does not hold
            // a deferred query.
            container.JobValidationRule = GetJobService().GetValidationRules(typeof(IJob)).ToList(); ;
        }

        public override void SetupContainerObjectNewContainer(JobDetailContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            container.Job = GetJobService().GetNewItem();
            container.JobValidationRule = GetJobService().GetValidationRules(typeof(IJob)).ToList();
        }

        #endregion

        #region Services
        private ISAPIJobService GetJobService()
        {
            // The first call creates the service and stores it; later calls return the stored one.
            return _jobService ?? (_jobService = CreateService<ISAPIJobService>());
        }

        private ISAPICardService GetCardService()
        {
            return _cardService ?? (_cardService = CreateService<ISAPICardService>());
        }

        #endregion

        #region ValidateAndProcessContainer

        protected override void PreValidateContainer(IJobDetailContainer container)
        {
           
        }

        /// <summary>
        /// A null job returns an empty result and saves nothing. For example, a single warning with
        /// ignoreWarnings false is returned without saving, while the same warning with
        /// ignoreWarnings true goes on to the update.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IJobDetailContainer container, bool ignoreWarnings)
        {
            var job = container.Job;

            if (job == null)
                return Enumerable.Empty<IValidationResult>();

            var validate = ValidateObject(container.Job, session, context).ToList();
            if (validate.Any(x => x.Severity == Severity.Error))
            {
                return validate;
            }
            if (!ignoreWarnings)
            {
                if (validate.Any(x => x.Severity == Severity.Warning))
                {
                    return validate;
                }
            }
            // The update results replace the validation list, so any ignored warnings are not
            // returned to the caller.
            validate = UpdateServiceObject<ISAPIJobService, IJob>(job, out var outJobList).ToList();
            // The job comes back through the out parameter, so the caller sees the updated job in
            // the container.
            container.Job = outJobList;            

            // Submission happens only on this path; the early returns for errors or warnings leave
            // the session unsubmitted.
            session.SubmitChanges();
            return validate;
        }

        #endregion
    }

}
