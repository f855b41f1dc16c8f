/*
 * Holds an inventory adjustment event and its lines, with current values and on-hand quantities
 * keyed by int, the validation rules for the event and for its lines, a next event id and a
 * category. Flags record whether the adjustment is financially editable and whether its business
 * event is reconciled.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAdjustInventoryContainer : IObjectContainer
    {
        List<IInventoryAdjustmentEventLine> InventoryAdjustmentEventLineList { get; set; }
        string NextEventId { get; set; }
        IInventoryAdjustmentEvent InventoryAdjustmentEvent { get; set; }
        bool IsFinancialEditable { get; set; }
        Dictionary<int, decimal> CurrentValueDictionary { get; set; }
        Dictionary<int, double> OnHandQuantityDictionary { get; set; }
        IEnumerable<IBusinessRuleDescriptor> InventoryAdjustmentLineValidationRules { get; }
        IEnumerable<IBusinessRuleDescriptor> InventoryAdjustmentValidationRules { get; }
        bool IsBusinessEventReconciled { get; }
        ICategory Category { get; }
    }
}
