/*
 * Holds one inventory adjustment for editing: the event, its lines, per-int-key value and quantity
 * dictionaries, validation rule descriptors and category. Through
 * IPublishableBusinessEventContainer it exposes the event's id, date and new flag, plus a fixed
 * event type name.
 */
#region

using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class AdjustInventoryContainer : API.IAdjustInventoryContainer, IPublishableBusinessEventContainer
    {
        public List<IInventoryAdjustmentEventLine> InventoryAdjustmentEventLineList { get; set; }
        public string NextEventId { get; set; }
        public IInventoryAdjustmentEvent InventoryAdjustmentEvent { get; set; }
        public bool IsFinancialEditable { get; set; }
        public Dictionary<int, decimal> CurrentValueDictionary { get; set; }
        public Dictionary<int, double> OnHandQuantityDictionary { get; set; }
        public IEnumerable<IBusinessRuleDescriptor> InventoryAdjustmentLineValidationRules { get; internal set; }
        public IEnumerable<IBusinessRuleDescriptor> InventoryAdjustmentValidationRules { get; internal set; }
        public bool IsBusinessEventReconciled { get; internal set; }
        public ICategory Category { get; internal set; }

        /// <summary>
        /// These getters read through InventoryAdjustmentEvent and throw NullReferenceException
        /// when it is null.
        /// </summary>
        public string EventIdentifier { get { return InventoryAdjustmentEvent.EventId; } }
        /// <summary>
        /// Always the name of the Adjustment enum value, whatever the event holds.
        /// </summary>
        public string CompanyFileEventType { get { return Huxley.API.Enums.BusinessEventOfType.Adjustment.ToString(); } }
        public DateTime? DateOccurred { get { return InventoryAdjustmentEvent.DateOccurred; } }
        public bool? IsNew { get { return InventoryAdjustmentEvent.IsNew; } }
    }
}
