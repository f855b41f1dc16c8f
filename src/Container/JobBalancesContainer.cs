/*
 * Loads, validates and saves opening balances for the balance records of one job. Loading by id
 * fills JobBalanceList from the job balance service, and a new container gets an empty list
 * instead. Processing validates every balance first and returns the results without saving if any
 * is an error, or a warning while warnings are not ignored. Otherwise, for each balance whose job
 * is found, it applies the opening balance taken from JobBalancesUpdatedList, then submits the
 * session once.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using API;
    using BusinessLayer.Framework.Core;
    using Core;
    using Huxley.API.Configuration;
    using Huxley.API.Core;
    using DataAccessLayer.Data;
    using VALNEVIK.Huxley.API.Core.Validation;
    using Services.API.Validation;
    using Services.API.EntityServices;
    using Huxley.API.Enums;

    using ServiceModel;

    using Huxley.API.Entities;
    using Huxley.API.Services.Entities;

    [RegisterProfiledTypeAttribute(
    typeof(IJobBalancesContainerService),
    ProductCode.None,
    ComplianceRegion.None)]
    [EndpointContract(typeof(IJobBalancesContainerService))]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class JobBalancesContainerService : ObjectContainerBusinessServiceBase<JobBalancesContainer, IJobBalancesContainer>, IJobBalancesContainerService
    {
        public JobBalancesContainerService(ICompanyFile cf) : base(cf)
        {               
        }

        protected override void SetupCompositeObject(CompositeObjectBase<JobBalancesContainer> composite)
        {
            base.SetupCompositeObject(composite);

            this.SetUserPreferences(composite);
            this.SetReferenceValues(composite, SetType.JobBalanceOptions);
        }

        protected override void SetupContainerObjectById(JobBalancesContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var service = this.GetJobBalancesService();
            // The id is used as a job id, and every balance of that job is copied into a list on
            // the container.
            container.JobBalanceList = service.GetAllJobBalancesByJobId(id).ToList();			
        }

        public override void SetupContainerObjectNewContainer(JobBalancesContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            // An empty list rather than null lets PreValidateContainer accept a new container.
            container.JobBalanceList = new List<IJobBalance>();			
        }

        private ISAPIJobBalanceService GetJobBalancesService()
        {
            return this.CreateService<ISAPIJobBalanceService>();
        }

        private ISAPIJobService GetJobService()
        {
            return this.CreateService<ISAPIJobService>();
        }

        protected override void PreValidateContainer(IJobBalancesContainer container)
        {
            // Only null is rejected; an empty list passes, and processing then just submits the
            // session and returns no results.
            if (container.JobBalanceList == null)
            {
                throw new ArgumentException("You must provide an jobBalanceList to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IJobBalancesContainer container, bool ignoreWarnings)
        {
            var jobBalanceList = container.JobBalanceList;
            // With a null list, nothing is validated or saved and no results are returned.
            if (jobBalanceList == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var validationResultsList = new List<IValidationResult>();
            foreach (var jobBalance in jobBalanceList)
            {
                // Every balance is validated before any is changed, so one invalid balance blocks
                // saving all of them.
                var individualValidationResultsList = this.ValidateObject(jobBalance, session, context).ToList();
                validationResultsList.AddRange(individualValidationResultsList);
            }
            
            // Errors always stop the save, while warnings stop it only when ignoreWarnings is
            // false; in both cases the full result list is returned so the caller sees every
            // problem.
            if (validationResultsList.Any(x => x.Severity == Severity.Error))
            {
                return validationResultsList;
            }

            if (!ignoreWarnings)
            {
                if (validationResultsList.Any(x => x.Severity == Severity.Warning))
                {
                    return validationResultsList;
                }
            }

            foreach (var jobBalance in jobBalanceList)
            {
                // When the job lookup returns null, that balance is skipped and the rest are still
                // applied.
                var item = this.GetJobService().GetItemById(jobBalance.JobId);

                if (item != null)
                {
                    // The opening balance is looked up with the balance object itself as the key,
                    // so each balance reaching this line needs a matching entry in
                    // JobBalancesUpdatedList.
                    var openingBalance = container.JobBalancesUpdatedList[jobBalance];
                    this.GetJobBalancesService().SetOpeningBalanceAndUpdateChanges(item, jobBalance.AccountId, openingBalance);							
                }
            }

			// Changes are submitted once, after every balance has been applied; the empty result
			// then signals success.
			session.SubmitChanges();

			return Enumerable.Empty<IValidationResult>();
        }
    }
}
