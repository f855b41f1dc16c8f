/*
 * Saves a settle-sale-return event together with an optional finance-charge sale and any discount
 * sale and settlement pairs in one processing step. PerformProcessing first validates every object
 * through ValidateBusinessObjects and stops on errors, or on warnings unless they are ignored. It
 * then inserts the finance charge and the discounts, links their new ids into the settlement
 * records, and saves the main settlement. The session is submitted only when that final save
 * reports no error.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType(typeof(IApplyToSaleContainerService))]
	[EndpointContract(typeof(IApplyToSaleContainerService))]
	public class ApplyToSaleContainerService
		: ObjectContainerBusinessServiceBase<ApplyToSaleContainer, IApplyToSaleContainer>, IApplyToSaleContainerService
	{
		public ApplyToSaleContainerService(ICompanyFile cf) : base(cf)
		{
		}

		private ISAPISaleEventService GetSaleService()
		{
			return CreateService<ISAPISaleEventService>();
		}

		private ISAPISettleSaleReturnEventService GetSettleSaleReturnService()
		{
			return CreateService<ISAPISettleSaleReturnEventService>();
		}

		/// <summary>
		/// Collects the results for the main settlement, the finance charge if present, and both
		/// the sale and the settlement of each discount pair into one list, so one check covers
		/// them all.
		/// </summary>
		private IEnumerable<IValidationResult> ValidateBusinessObjects(IDataContext session,
			IValidationContext context, IApplyToSaleContainer container)
		{
			var validationResults = ValidateObject(container.SettleSaleReturnEvent, session, context).ToList();
			if (container.FinanceCharge != null)
			{
				validationResults.AddRange(ValidateObject(container.FinanceCharge,
					session, context));
			}
			if (container.Discounts != null && container.Discounts.Any())
			{
				foreach (var discount in container.Discounts)
				{
					var sale = discount.Key;
					var settleSaleReturn = discount.Value;
					validationResults.AddRange(ValidateObject(sale, session, context));
					validationResults.AddRange(ValidateObject(settleSaleReturn, session, context));
				}
			}
			return validationResults;
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
			IApplyToSaleContainer container, bool ignoreWarnings)
		{
			// A container with no settlement yields no results and saves nothing, not even a
			// finance charge or discounts.
			if (container.SettleSaleReturnEvent == null)
				return Enumerable.Empty<IValidationResult>();

			var validationResults = ValidateBusinessObjects(session, context, container);

			// With ignoreWarnings false, a single warning anywhere stops processing before any
			// insert is made.
			if (validationResults.Any(x => x.Severity == Severity.Error)
				|| (!ignoreWarnings && validationResults.Any(x => x.Severity == Severity.Warning)))
				return validationResults;

			var settle = container.SettleSaleReturnEvent;
			
			if (container.FinanceCharge != null)
			{
				// The finance charge is inserted first because its generated id is needed on the
				// settlement line below.
				var financeChargeId = GetSaleService().InsertItem(container.FinanceCharge).Id;

				// Links the first line that is still unsaved to the new finance-charge sale; First
				// throws if no such line exists.
				settle.Lines.OfType<ISettleSaleReturnToSaleEventLine>().First(x => x.SaleEventId.IsNew())
					.SaleEventId = financeChargeId;
			}

			if (container.Discounts != null && container.Discounts.Any())
			{
				foreach (var discount in container.Discounts)
				{
					var sale = discount.Key;
					var settleSaleReturn = discount.Value;
					// Each discount sale is inserted before its settlement so that the settlement
					// can point at the sale's new id.
					var saleId = GetSaleService().InsertItem(sale);
					((ISAPISettleSaleReturnEvent)settleSaleReturn).SaleEventId = saleId.Id;
					GetSettleSaleReturnService().InsertItem(settleSaleReturn);
				}
			}

			// The settlement is saved after the finance-charge line has been relinked, and the
			// saved copy is put back into the container.
			validationResults = UpdateServiceObject<ISAPISettleSaleReturnEventService, ISettleSaleReturnEvent>
				(container.SettleSaleReturnEvent, out var savedSettle);

			container.SettleSaleReturnEvent = savedSettle;

			// On an error from this save, SubmitChanges is skipped, so the inserts made above are
			// not submitted by this method.
			if (!validationResults.Any(v => v.Severity == Severity.Error))
				session.SubmitChanges();

			return validationResults;
		}
	}
}
