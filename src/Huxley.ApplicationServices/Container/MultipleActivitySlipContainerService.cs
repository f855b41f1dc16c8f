using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.API.ValueObjects.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.TimeBilling.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>Container service for multiple activitySlips (timesheet) </summary>
	[RegisterProfiledType(typeof(IMultipleActivitySlipContainerService), ProductCode.Basic, ComplianceRegion.Generic)]
	[EndpointContract(typeof(IMultipleActivitySlipContainerService))]
	public class MultipleActivitySlipContainerService
		: ObjectContainerBusinessServiceBase<MultipleActivitySlipContainer, IMultipleActivitySlipContainer>,
		  IMultipleActivitySlipContainerService
	{
		private IIntActivityService _activityService;
		private ISAPIActivitySlipService _activitySlipService;

		/// <summary>
		/// Initializes a new instance of the <see cref="MultipleActivitySlipContainerService"/> class.
		/// </summary>
		/// <param name="cf">The cf.</param>
		public MultipleActivitySlipContainerService(ICompanyFile cf) : base(cf)
		{
		}

		/// <summary>
		/// Create and populate the composite object
		/// </summary>
		/// <param name="composite">The composite.</param>
		protected override void SetupCompositeObject(CompositeObjectBase<MultipleActivitySlipContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetUserPreferences(composite);
			SetLookupValues(composite, SetType.PaySlipLayout);
			SetLookupValues(composite, SetType.TimeBillingClockStyle);
		}

		/// <summary>
		/// Sets values for the passed container retrieved from the given card id.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <param name="id">The identifier.</param>
		protected override void SetupContainerObjectById(MultipleActivitySlipContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);
			// Slips are kept in date order, and the activity list follows the order in which each
			// activity first appears among them.
			container.ActivitySlipSummary = GetActivitySlipService().GetActivitySlipByCardId(id).OrderBy(a => a.Date).ToList();
			container.ActivityInfoList = new List<IActivity>();
			foreach (IActivitySlip sl in container.ActivitySlipSummary)
			{
				IActivity list = GetActivityInfo(sl.ActivityId, container.ActivityInfoList);
				if (list != null)
				{
					container.ActivityInfoList.Add(list);
				}
			}
		}

		/// <summary>
		/// Takes an activity id. Returns null when that id is already in infoList, so the caller
		/// adds each activity only once and looks it up only once.
		/// </summary>
		private IActivity GetActivityInfo(int slipId, IEnumerable<IActivity> infoList)
		{
			bool found = infoList.Any(a => a.Id.Equals(slipId));
			if (found)
			{
				return null;
			}
			return GetActivityService().GetItemById(slipId);
		}

		/// <summary>
		/// Each service is created on first use and then reused for the rest of this instance's
		/// life.
		/// </summary>
		private IIntActivityService GetActivityService()
		{
			return _activityService
				?? (_activityService = this.CreateService<IIntActivityService>());
		}
		private ISAPIActivitySlipService GetActivitySlipService()
		{
			return _activitySlipService
				?? (_activitySlipService = this.CreateService<ISAPIActivitySlipService>());
		}

		/// <summary>
		/// Check that the container contains all required data for successful processing
		/// </summary>
		/// <param name="container"></param>
		protected override void PreValidateContainer(IMultipleActivitySlipContainer container)
		{
			if (container.ActivitySlipSummary == null)
			{
				throw new ArgumentException("You must provide an activity slip summary to process", "container");
			}
		}

		/// <summary>
		/// Perform the required business logic to persist the activity slip container
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="context">The context.</param>
		/// <param name="container">The container.</param>
		/// <param name="ignoreWarnings">The ignore warnings.</param>
		/// <returns></returns>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IMultipleActivitySlipContainer container, bool ignoreWarnings)
		{
			IList<IActivitySlip> slips = container.ActivitySlipSummary;
			// A null summary gives an empty result rather than an exception.
			if (slips == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}
			List<IValidationResult> results = new List<IValidationResult>();
			foreach (IActivitySlip s in slips)
			{
				IEnumerable<IValidationResult> r = ValidateObject(s, session, context);
				// The first slip with an error, or with a warning when warnings are not ignored,
				// stops the loop. Only that slip's results are returned, and slips already
				// submitted earlier in the loop stay submitted.
				if (r.Any(x => x.Severity == Severity.Error))
				{
					return r;
				}

				if (ignoreWarnings == false)
				{
					if (r.Any(x => x.Severity == Severity.Warning))
					{
						return r;
					}
				}

				IActivitySlip travelSlip;
				r = UpdateServiceObject<IIntActivitySlipService, IActivitySlip>(s, out travelSlip);
				if (r.Any())
				{
					results.AddRange(r);
				}
				// Changes are submitted slip by slip, so each slip is submitted before the next
				// one is validated.
				session.SubmitChanges();
			}

			return results;
		}

		#region as of v11.1.0
		public ICompositeObject<IMultipleActivitySlipContainer> GetCompositeOject(IEnumerable<IObjectSetVersion> objectSetVersions, int cardId, DateTime dateFrom, DateTime dateTo)
		{
			ICompositeObject<IMultipleActivitySlipContainer> cObject = GetCompositeObjectNewContainer(objectSetVersions);
			// A missing composite or container gives null to the caller rather than an exception.
			if (cObject == null)
			{
				return null;
			}
			IMultipleActivitySlipContainer container = cObject.ObjectContainer;
			if (container == null)
			{
				return null;
			}

			// ToList runs inside the using block so the slips are loaded before the unit of work
			// is disposed.
			using (var uow = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(true))
			{
				container.ActivitySlipSummary = GetActivitySlipService().GetItemsByDateRange(uow, cardId, dateFrom, dateTo).OrderBy(a => a.Date).ToList();
			}

			// get the unique list of activity ids to insert into the container
			IEnumerable<int> ids = container.ActivitySlipSummary.Where(a => a.ActivityId > 0).Select(a => a.ActivityId).Distinct();

			// Slips with an ActivityId of zero or less add no id, so this list can hold fewer
			// activities than there are slips.
			container.ActivityInfoList = GetActivityService().GetMultipleItemsById(ids).ToListWithCheck();

			return cObject;
		}
		#endregion
	}

	/// <summary>
	/// Class to hold timesheet (multiple slips) data access elements for container class
	/// </summary>
	[Serializable]
	public class MultipleActivitySlipContainer : IMultipleActivitySlipContainer
	{
		#region _MANAGED_

		public IList<IActivitySlip> ActivitySlipSummary { get; set; }

		public IList<IActivity> ActivityInfoList { get; set; }

		#endregion
	}
}
