/*
 * Holds an item with its registers, image, custom fields and lists, price levels, location
 * summaries and stock figures, plus flags for image removal, changed purchased and sold states,
 * and use.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IItemContainer : IObjectContainer
    {
        IItem Item { get; set; }
        IList<IItemRegister> ItemRegisters { get; set; }
        IItemImage ItemImage { get; set; }
        bool RemoveItemImage { get; set; }
        IEnumerable<ICustomField> CustomFields { get; }
        IEnumerable<ICustomList> CustomLists { get; }
        IEnumerable<ICustomListValue> CustomListValues { get; }
        IEnumerable<IPriceLevel> PriceLevels { get; }
        IList<IItemLocationSummary> ItemLocationSummary { get; set; }
        /// <summary>
        /// A double, while the on-order, committed and value figures are decimals, so combining
        /// them needs a conversion.
        /// </summary>
        double OnHandQuantity { get; }
        decimal OnOrderQuantity { get; }
        decimal OnCommittedQuantity { get; }
        decimal CurrentValue { get; }
        bool IsPurchasedStateChanged { get; set; }
        bool IsSoldStateChanged { get; set; }
        bool ItemIsInUse { get; set; }
    }
}
