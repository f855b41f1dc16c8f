/*
 * Marks or unmarks job expense lines as reimbursed. The container carries a card, the summaries
 * already reimbursed and still to reimburse, and an IsReimbursed flag. GetCompositeObjectById
 * builds a new container and fills the card and both lists for a job. Processing walks
 * JobsReimbursed and, depending on the flag, calls reimburse or unreimburse on the event service
 * that matches each summary's domain type, then submits the session once. The card and
 * presentation services are created on first use and cached on the instance.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    using API;
    using Core;
    
    using Huxley.API.Configuration;
    using Huxley.API.Core;
    using BusinessLayer.Framework.Core;    
    using DataAccessLayer.Data;

    using ServiceModel;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.Services.API.Validation;
    using VALNEVIK.Huxley.Presentation.API;
    using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
    using Huxley.Services;
    using Services.API.EntityServices;
    using Huxley.API.Entities.PayrollAU;
    using Huxley.Services.API.PayrollAU.Services;
    using Huxley.API.Services.Accounting;
    using Huxley.API.Services.PayrollAU;

    /// <summary>
    /// Processing reads only JobsReimbursed and IsReimbursed; the card and JobsToReimbursed are
    /// filled for display on load.
    /// </summary>
    [Serializable]
    public class JobReimburseContainer : IJobReimburseContainer
    {
        public List<IJobReimburseSummary> JobsReimbursed { get; set; }
        
        /// <summary>
        /// Filled on load from the same summary query with its flag set to false; processing does
        /// not read it.
        /// </summary>
        public List<IJobReimburseSummary> JobsToReimbursed { get; set; }

        public ICard Card { get; set; }

        /// <summary>
        /// When true, processing undoes the reimbursement of every summary in JobsReimbursed; when
        /// false, it reimburses them.
        /// </summary>
        public bool IsReimbursed { get; set; }
    }

    [RegisterProfiledTypeAttribute(
    typeof(IJobReimburseContainerService),
    ProductCode.None,
    ComplianceRegion.None)]
    [EndpointContract(typeof(IJobReimburseContainerService))]
    public class JobReimburseContainerService : ObjectContainerBusinessServiceBase<JobReimburseContainer, IJobReimburseContainer>, IJobReimburseContainerService
    {
        private ISAPICardService _cardService;
        private IPresentationService _presentationService;

        public JobReimburseContainerService(ICompanyFile cf)
           : base(cf)
        {
        }

        /// <summary>
        /// Starts from a new container rather than loading one by id, then fills it, with jobId
        /// choosing the summaries and cardId the card. Returns null if the base builds no composite
        /// or no container.
        /// </summary>
        public ICompositeObject<IJobReimburseContainer> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int jobId, int cardId)
        {
            var composite = GetCompositeObjectNewContainer(objectSetVersions);
            if (composite == null)
                return null;

            var container = composite.ObjectContainer;
            if (container == null)
                return null;

            container.Card = this.CardService.GetItemById(cardId);
            // The same query runs twice: true gives the summaries already reimbursed, and false
            // gives those still to reimburse.
            container.JobsReimbursed = this.PresentationService.GetJobReimburseSummary(jobId, true).ToList();
            container.JobsToReimbursed = this.PresentationService.GetJobReimburseSummary(jobId, false).ToList();
            return composite;
        }

        private ISAPICardService CardService
        {
            get
            {
                // Created on the first call and reused for the rest of this instance's life;
                // PresentationService below works the same way.
                return _cardService ?? (_cardService = this.CreateService<ISAPICardService>());
            }
        }

        private IPresentationService PresentationService
        {
            get
            {
                return _presentationService ?? (_presentationService = this.CreateService<IPresentationService>());
            }
        }

        protected override void PreValidateContainer(IJobReimburseContainer container)
        {
            // Only JobsReimbursed is checked, so a null Card or JobsToReimbursed is accepted.
            if (container.JobsReimbursed == null)
                throw new ArgumentException("You must provide a list of JobsReimbursed to process", typeof(JobReimburseContainer).Name);
        }
        
        private void ReimburseExpenses(IJobReimburseSummary busObj)
        {			
			// The domain type is compared by exact Type equality, so at most one branch runs, and
			// a summary of any other type is passed over without an error. Employee payments also
			// pass the job id.
			if (busObj.DomainType == typeof(ICashPaymentEvent))
			{
                this.CreateService<ISAPICashPaymentEventService>().ReimburseExpenses(busObj.EventId, busObj.LineId);
			}
			if (busObj.DomainType == typeof(IPurchaseEvent))
			{			
                this.CreateService<ISAPIPurchaseEventService>().ReimburseExpenses(busObj.EventId, busObj.LineId);
			}
            if (busObj.DomainType == typeof(IEmployeePaymentEvent))
            {
                this.CreateService<ISAPIEmployeePaymentEventService>().ReimburseExpenses(busObj.EventId, busObj.LineId, busObj.JobId);
            }
        }
        
        private void UnReimburseExpenses(IJobReimburseSummary busObj)
        {
			if (busObj.DomainType == typeof(ICashPaymentEvent))
			{
                this.CreateService<ISAPICashPaymentEventService>().UnReimburseExpenses(busObj.EventId, busObj.LineId);
			}

			if (busObj.DomainType == typeof(IPurchaseEvent))
			{
                this.CreateService<ISAPIPurchaseEventService>().UnReimburseExpenses(busObj.EventId, busObj.LineId);
			}

            if (busObj.DomainType == typeof(IEmployeePaymentEvent))
            {
                this.CreateService<ISAPIEmployeePaymentEventService>().UnReimburseExpenses(busObj.EventId, busObj.LineId, busObj.JobId);
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IJobReimburseContainer container, bool ignoreWarnings)
        {
            var jobsReimbursedList = container.JobsReimbursed;
            if (jobsReimbursedList == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }
            // No validation is done here, so the returned sequence is always empty.
            var validationResultsList = Enumerable.Empty<IValidationResult>();

            foreach (var jobsReimbursedItem in jobsReimbursedList)
            {
                // The flag applies to the whole list, so one call either reimburses or
                // unreimburses every item, never a mix.
                if (container.IsReimbursed)
                    this.UnReimburseExpenses(jobsReimbursedItem);
                else
                    this.ReimburseExpenses(jobsReimbursedItem);
            }
            // A single submit after all items are handled.
            session.SubmitChanges();
            return validationResultsList;
        }
    }
}
