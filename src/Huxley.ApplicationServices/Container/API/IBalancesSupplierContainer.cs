using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>What suppliers are owed: the open purchases, the suppliers, and the balance of the linked payables account.</summary>
    public interface IBalancesSupplierContainer : IObjectContainer
    {
        decimal LinkedAccountBalance { get; set; }
        IEnumerable<IPurchaseRegisterSummary> PurchaseRegisterSummary { get; set; }
        IEnumerable<ICardLookup> SupplierLookups { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseEventRules { get; set; }
    }
}
