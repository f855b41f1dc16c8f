/*
 * Serializable carrier for custom fields, custom lists and price levels, each kept alongside the
 * business rule descriptors for its type. All six are plain settable sequences that stay null
 * until set.
 */
#region using

using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Core.Validation;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CustomListFieldsAndNamesContainer : API.ICustomListFieldsAndNamesContainer
    {
        #region Implementation of ICustomListFieldsAndNamesContainer

        public System.Collections.Generic.IEnumerable< ICustomField > CustomFields 
        { get; set; }
        public System.Collections.Generic.IEnumerable< ICustomList > CustomLists 
        { get; set; }
        public System.Collections.Generic.IEnumerable< IPriceLevel > PriceLevels 
        { get; set; }

        /// <summary>
        /// These three rule sets pair with the sequences above, for lists, fields and price levels
        /// in turn.
        /// </summary>
        public System.Collections.Generic.IEnumerable< IBusinessRuleDescriptor > CustomListRules 
        { get; set; }
        public System.Collections.Generic.IEnumerable< IBusinessRuleDescriptor > CustomFieldRules 
        { get; set; }
        public System.Collections.Generic.IEnumerable< IBusinessRuleDescriptor > PriceLevelRules 
        { get; set; }

        #endregion
    }
}
