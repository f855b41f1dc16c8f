/*
 * Builds, loads and saves containers that hold one historical sale event. Composite setup adds
 * user preferences, customer, supplier and card lookups, and default accounts. A container is then
 * filled in one of three ways: from an existing sale by id, as a blank sale with one line, or as a
 * reversal of an existing sale. New and reversal containers take the next event id from the sale
 * event service. Saving validates the sale and stops on errors or on warnings that are not
 * ignored; otherwise it updates the sale through the sale event service and submits the session.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Core.BusinessRules;
using VALNEVIK.Huxley.API.Core.BusinessRules.Accounting;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities;

using ProductCode = VALNEVIK.Huxley.API.Configuration.ProductCode;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;
using Multiple40Migrator = VALNEVIK.Huxley.Services.API.Import.Multiple40.Multiple40Migrator;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType(typeof(IHistoricalSaleContainerService), ProductCode.MobileRegister, ComplianceRegion.Global)]
	[EndpointContract(typeof(IHistoricalSaleContainerService))]
	public class HistoricalSaleContainerService : VALNEVIK.Huxley.ApplicationServices.Core.ObjectContainerBusinessServiceBase<HistoricalSaleContainer, IHistoricalSaleContainer>, IHistoricalSaleContainerService
	{
		public HistoricalSaleContainerService(ICompanyFile cf) : base(cf)
		{
		}

		protected override void SetupCompositeObject(CompositeObjectBase<HistoricalSaleContainer> composite)
		{
			base.SetupCompositeObject(composite);

			SetUserPreferences(composite);
			SetLookupValues(composite, SetType.Customer);
			SetLookupValues(composite, SetType.Supplier);
			SetLookupValues(composite, SetType.Card);

			SetDefaultAccounts(composite);
		}

		protected override void SetupContainerObjectById(HistoricalSaleContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);

			var historicalSaleService = GetHistoricalSaleService();

			container.HistoricalSale = historicalSaleService.GetItemById(id);

			// Card and the editability flag are set here only when the loaded sale implements
			// ISAPISaleEvent; otherwise this method leaves them unassigned.
			var r = container.HistoricalSale as ISAPISaleEvent;
			if (r != null)
			{
				var baseEvent = container.HistoricalSale;
				// CardId is nullable, so a sale without a card skips the lookup and leaves
				// container.Card unset.
				if (baseEvent.CardId != null)
				{
					var presentationService = CreateService<IPresentationLookupService>();
					container.Card = presentationService.GetCardLookupById(baseEvent.CardId.Value);
				}

				container.isFinanciallyEditable = r.IsFinanciallyEditable;
			}
		}

		public override void SetupContainerObjectNewContainer(HistoricalSaleContainer container)
		{
			base.SetupContainerObjectNewContainer(container);

			var historicalSaleService = GetHistoricalSaleService();
			var defaultAccountSettingsService = GetDefaultAccountSettingsService();

			// A new sale is created with exactly one blank historical line.
			container.HistoricalSale = historicalSaleService.GetNewItem();
			container.HistoricalSale.Lines.Add(historicalSaleService.GetNewHistoricalLine());
			// The sale's account defaults to the account configured for the CostOfSale default
			// account setting.
			container.HistoricalSale.AccountId = defaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.CostOfSale).AccountId;
			// The next event id is stored on the container and also copied onto the sale, so both
			// carry the same value.
			container.NextEventId = historicalSaleService.GetNextEventId();
			container.HistoricalSale.EventId = container.NextEventId;
		}

		/// <summary>
		/// Loads the composite for id, then replaces its sale with the reversal produced by the
		/// sale event service and gives the reversal a fresh event id. The same composite object is
		/// returned, now holding the reversal instead of the original. Null is returned if the
		/// composite cannot be loaded or its container is not a HistoricalSaleContainer.
		/// </summary>
		public ICompositeObject<IHistoricalSaleContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
		{
			var historicalSaleContainerComposite = GetCompositeObjectById(objectSetVersions, id);
			if (historicalSaleContainerComposite == null)
				return null;

			var historicalSaleContainer = historicalSaleContainerComposite.ObjectContainer as HistoricalSaleContainer;
			if (historicalSaleContainer == null)
				return null;

			var historicalSaleService = GetHistoricalSaleService();
			
			historicalSaleContainer.HistoricalSale = historicalSaleService.GetReversal(historicalSaleContainerComposite.ObjectContainer.HistoricalSale);
			historicalSaleContainer.NextEventId = historicalSaleService.GetNextEventId();
			historicalSaleContainer.HistoricalSale.EventId = historicalSaleContainer.NextEventId;

			var r = historicalSaleContainer.HistoricalSale as ISAPISaleEvent;
			if (r != null)
			{
				historicalSaleContainer.isFinanciallyEditable = r.IsFinanciallyEditable;
			}	

			return historicalSaleContainerComposite;
		}

		/// <summary>
		/// Created on first use and cached in the field for the lifetime of this service instance.
		/// </summary>
		private IDefaultAccountSettingsService GetDefaultAccountSettingsService()
		{
			return _defaultAccountSettingsService ?? (_defaultAccountSettingsService = CreateService<IDefaultAccountSettingsService>());
		}

		private ISAPISaleEventService GetHistoricalSaleService()
		{
			return _saleEventService ?? (_saleEventService = CreateService<ISAPISaleEventService>());
		}

		protected override void PreValidateContainer(IHistoricalSaleContainer container)
		{
			if (container.HistoricalSale == null)
				throw new ArgumentException("You must provide an Historical Sale to process", "container");
		}

		/// <summary>
		/// Gating example: a single warning with ignoreWarnings false returns that warning and
		/// saves nothing. The same warning with ignoreWarnings true lets the update run. Any error
		/// always stops before the update.
		/// </summary>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IHistoricalSaleContainer container, bool ignoreWarnings)
		{
			ISaleEvent saleEvent = container.HistoricalSale;
			if (saleEvent == null)
				return Enumerable.Empty<IValidationResult>();

			var validationResults = ValidateObject(container.HistoricalSale, session, context).ToArray();
			if (validationResults.Any(x => x.Severity == Severity.Error))
				return validationResults;

			if (!ignoreWarnings)
				if (validationResults.Any(x => x.Severity == Severity.Warning))
					return validationResults;

			ISaleEvent updatedSaleEvent;
			// The update's own results replace the validation results, so on success the caller
			// sees only what the update reported. The container receives the updated sale returned
			// through the out parameter.
			validationResults = UpdateServiceObject<ISAPISaleEventService, ISaleEvent>(saleEvent, out updatedSaleEvent).ToArray();
			container.HistoricalSale = updatedSaleEvent;

			// Changes are committed only after the update has run. The early returns above leave
			// the session unsubmitted.
			session.SubmitChanges();

			return validationResults;
		}

		/// <summary>
		/// Both are filled lazily by the getters above and stay null until first requested.
		/// </summary>
		private IDefaultAccountSettingsService _defaultAccountSettingsService;
		private ISAPISaleEventService _saleEventService; 
	}
}
