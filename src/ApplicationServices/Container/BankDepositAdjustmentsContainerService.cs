/*
 * Loads and saves bank deposit adjustments through an IBankDepositAdjustmentsService that is
 * created on first use and shared by loading and processing. PreValidateContainer rejects a
 * container with no adjustment. PerformProcessing hands the adjustment to the service and returns
 * its results unchanged on any error; otherwise it drops the warnings, stores the processed
 * adjustment in the container and submits the session. Every composite is set up with the country,
 * state, salutation and currency lookup sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>Implementation of IBankDepositAdjustmentsContainerService</summary>
	[RegisterProfiledType(typeof(IBankDepositAdjustmentsContainerService))]
	[EndpointContract(typeof(IBankDepositAdjustmentsContainerService))]
	public class BankDepositAdjustmentsContainerService : ObjectContainerBusinessServiceBase<BankDepositAdjustmentsContainer, IBankDepositAdjustmentsContainer>, IBankDepositAdjustmentsContainerService
	{
		public BankDepositAdjustmentsContainerService(ICompanyFile cf) : base(cf)
		{
		}
		#region private

		private IBankDepositAdjustmentsService _bankDepositAdjustmentsService;

		/// <summary>
		/// The base setup runs first, and the four lookup sets are then added to the composite.
		/// </summary>
		protected override void SetupCompositeObject(CompositeObjectBase<BankDepositAdjustmentsContainer> composite)
		{
			base.SetupCompositeObject(composite);

			SetLookupValues(composite, SetType.Countries);
			SetLookupValues(composite, SetType.States);
			SetLookupValues(composite, SetType.Salutations);
			SetLookupValues(composite, SetType.Currencies);
		}

		#endregion

		/// <summary>
		/// Loads the adjustment for the given id into a composite obtained from GetCompositeObject.
		/// </summary>
		public ICompositeObject<IBankDepositAdjustmentsContainer> GetCompositeObjectNewContainerByAccountId(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
		{
			var composite = GetCompositeObject(objectSetVersions);
			if (composite == null) return null;
			var container = composite.ObjectContainer as BankDepositAdjustmentsContainer;
			// Unlike the case with no composite, a container of another type still returns the
			// composite, but without an adjustment loaded.
			if (container == null) return composite;

			var service = GetBankDepositAdjustmentsService();
			container.BankDepositAdjustment = service.GetBankDepositAdjustments(id);

			return composite;
		}

		private IBankDepositAdjustmentsService GetBankDepositAdjustmentsService()
		{
			if (_bankDepositAdjustmentsService == null)
			{
				_bankDepositAdjustmentsService = this.CreateService<IBankDepositAdjustmentsService>();
			}

			return _bankDepositAdjustmentsService;
		}

		/// <summary>
		/// Throws ArgumentException when the container holds no adjustment, so PerformProcessing
		/// can read it without a null check.
		/// </summary>
		protected override void PreValidateContainer(IBankDepositAdjustmentsContainer container)
		{
			if (container.BankDepositAdjustment == null)
				throw new ArgumentException("You must provide an BankDepositAdjustment to process", "container");
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IBankDepositAdjustmentsContainer container, bool ignoreWarnings)
		{
			IEnumerable<IValidationResult> validationResults;
			// The service applies ignoreWarnings itself and reports its results through the out
			// parameter.
			var bankDepositAdjustment = GetBankDepositAdjustmentsService().Process(container.BankDepositAdjustment, out validationResults, ignoreWarnings);

			// On an error, the container keeps the adjustment it was sent with and nothing is
			// submitted.
			if (validationResults.Any(x => x.Severity == Severity.Error))
				return validationResults;

			// Clear the warnings
			validationResults = new List<IValidationResult>();
			// The processed adjustment replaces the one sent in, so the caller sees what the
			// service returned, and on success it gets an empty result list.
			container.BankDepositAdjustment = bankDepositAdjustment;
			// End this with a SubmitChanges
			session.SubmitChanges();

			return validationResults;
		}
	}
}
