/*
 * Validates and saves a container's list of job budgets. PreValidateContainer rejects a null list.
 * PerformProcessing validates every budget and stops on any error, and also stops on any warning
 * unless ignoreWarnings is true. It then updates the budgets through the job budget service, which
 * is created once and cached, and submits the session only if the update reported no errors.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using System.Collections.Generic;
using System.Linq;
using Services = VALNEVIK.Huxley.Services;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[BusinessLayer.Framework.Core.RegisterProfiledType(typeof (IBalancesJobContainerService), ProductCode.InfoHub, ComplianceRegion.Australia)]
	[ServiceModel.EndpointContract(typeof (IBalancesJobContainerService))]
	public class BalancesJobContainerService : ObjectContainerBusinessServiceBase
	        <BalancesJobContainer, IBalancesJobContainer>, IBalancesJobContainerService
	{
		private Services.API.EntityServices.ISAPIAccountService _accountService;
		private ISAPIJobBudgetService _jobBudgetService;

		public BalancesJobContainerService(Huxley.API.Core.ICompanyFile cf) : base(cf)
		{
		}

		#region Private properties

		private Services.API.EntityServices.ISAPIAccountService AccountService
		{
			get
			{
				if (_accountService == null)
				{
					_accountService = CreateService<Services.API.EntityServices.ISAPIAccountService>();
				}
				return _accountService;
			}
		}

		private ISAPIJobBudgetService JobBudgetService
		{
			get
			{
				{
					if (_jobBudgetService == null)
					{
						_jobBudgetService = CreateService<ISAPIJobBudgetService>();
					}
					return _jobBudgetService;
				}
			}
		}

		#endregion


		protected override void PreValidateContainer(IBalancesJobContainer container)
		{
			if (container.JobBudgets == null)
			{
				throw new System.ArgumentException("You must provide Job budget list to process", "container");
			}
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, Services.API.Validation.IValidationContext context, IBalancesJobContainer container, bool ignoreWarnings)
		{
			var result = new List<IValidationResult>();
			List<IJobBudget> jobBudgets = container.JobBudgets;
			// An empty list returns no results and saves nothing.
			if (jobBudgets == null || !jobBudgets.Any())
			{
				return Enumerable.Empty<IValidationResult>();
			}

			var validationResult = ValidateList(jobBudgets, session, context);
			result.AddRange(validationResult);
			// Any validation error stops processing before anything is updated.
			if (result.Any(x => x.Severity == Severity.Error))
			{
				return result;
			}

			// When warnings are not ignored, any warning returns the results without saving, so
			// the caller can resubmit with ignoreWarnings set to true.
			if (ignoreWarnings == false)
			{
				if (result.Any(x => x.Severity == Severity.Warning))
				{
					return result;
				}
			}
			// Update results are appended after the validation results, so the returned list holds
			// both.
			validationResult = UpdateServiceObjects(jobBudgets, JobBudgetService);
			result.AddRange(validationResult);
			if (result.Any(x => x.Severity == Severity.Error))
			{
				return result;
			}
			// Changes are submitted only when neither validation nor the update produced an error.
			session.SubmitChanges();
			return result;
		}
	}
}
