/*
 * Serializable holder for supplier balance data: the linked account balance, purchase register
 * summaries, supplier card lookups and purchase event rules. Every member is a plain settable
 * auto-property with no logic.
 */
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[System.Serializable]
	public class BalancesSupplierContainer : IBalancesSupplierContainer, Huxley.API.Core.IObjectContainer
	{
		public decimal LinkedAccountBalance { get; set; }

		public IEnumerable<IPurchaseRegisterSummary> PurchaseRegisterSummary { get; set; }

		public IEnumerable<ICardLookup> SupplierLookups { get; set; }

		public IEnumerable<IBusinessRuleDescriptor> PurchaseEventRules { get; set; }
	}
}
