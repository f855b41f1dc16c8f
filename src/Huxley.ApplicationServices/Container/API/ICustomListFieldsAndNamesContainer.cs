/*
 * Holds custom fields, custom lists and price levels, each paired with its own sequence of
 * business rule descriptors; every member is settable.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICustomListFieldsAndNamesContainer : IObjectContainer
    {
        IEnumerable<ICustomField> CustomFields { get; set; }
        IEnumerable<ICustomList> CustomLists { get; set; }
        IEnumerable<IPriceLevel> PriceLevels { get; set; }
        /// <summary>
        /// The rule properties put CustomListRules before CustomFieldRules, the reverse of the data
        /// properties above.
        /// </summary>
        IEnumerable<IBusinessRuleDescriptor> CustomListRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> CustomFieldRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PriceLevelRules { get; set; }
    }
}
