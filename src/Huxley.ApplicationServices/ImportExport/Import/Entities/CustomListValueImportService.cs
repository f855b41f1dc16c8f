/*
 * Drives the import of custom list values: it fixes the allowed duplicate modes, registers
 * validation rules for each column, locates an existing value for a row, and hands entity filling
 * to CustomListValueFormatter. An existing value is found by resolving the row's type letter and
 * list number to a custom list, then matching the row's text, cut to 30 characters, within that
 * list. Before a value is deleted, each card or item still holding it loses that link and is named
 * by id in a warning. Type letters are parsed here with the same region rules as the formatter.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.ValidationFramework;

    [RegisterProfiledType(typeof(ICustomListValueImportService))]
    public class CustomListValueImportService : ImportService<ICustomListValue, API.Services.Entities.ICustomListValueService>,
        ICustomListValueImportService
    {
        /// <summary>
        /// These property names key the row's columns and the rules below, and they match the case
        /// labels in CustomListValueFormatter.
        /// </summary>
        private const string PROPERTY_VALUE = "Value";
        private const string PROPERTY_TYPE = "Type";
        private const string PROPERTY_LISTINDEX = "ListIndex";
        private const string PROPERTY_UPDATEVALUE = "UpdateName";

        public CustomListValueImportService(ICompanyFile cf)
            : base(cf)
        {
            // The flags are combined with |, so any of the three modes is accepted, and rows are
            // matched to existing values by identifier.
            AcceptableMode = DuplicateCheckMode.CreateNew | DuplicateCheckMode.StrictCreateNew | DuplicateCheckMode.Update;
            AcceptableIdentifyBy = IdentifyBy.Identifier;
        }

        protected override ICustomListValue GetItem(ImportSettings settings)
        {
            var type = CustomListTypeParse(GetRecordValue(PROPERTY_TYPE));
            var customListIndex = ParseCustomListIndex(GetRecordValue(PROPERTY_LISTINDEX));
            var customListValue = GetRecordValue(PROPERTY_VALUE);
            // The text is cut to at most 30 characters before matching, so a 40-character text is
            // compared by its first 30.
            customListValue = customListValue.Substring(0, Math.Min(customListValue.Length, 30));
            var customList = CompanyFile.Application.CreateService<API.Services.Entities.ICustomListService>(CompanyFile)
                     .GetCustomListByTypeIndex(type, customListIndex);
            if (customList != null)
            {
                // SingleOrDefault returns null when no value in the list has this text, and it
                // throws if more than one value does.
                return CompanyFile.Application.CreateService<API.Services.Entities.ICustomListValueService>(CompanyFile)
                    .GetValuesByList(customList.Id).SingleOrDefault(x => x.Value == customListValue);
            }

            // With no list for this type and number, there is no existing value to return.
            return null;
        }

        protected override IEntityFormatter<ICustomListValue> GetFormatter()
        {
            return new CustomListValueFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// Every rejected row is reported with the duplicate identifier code, whatever the entity.
        /// </summary>
        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(ICustomListValue entity)
        {
            yield return ValidationCodes.InsertUpdateCustomListValueDuplicateIdentifier;
        }

        /// <summary>
        /// Each rule is bound to one column. Failures on Value, Type and ListIndex are errors,
        /// while over-long text only raises warnings. The two UpdateName rules run only for the
        /// Update action.
        /// </summary>
        protected override void AddImportRules()
        {
            ImportValidationManager.AddImportRule(
                new ImportRuleHandler(ValidateValue), Severity.Error, PROPERTY_VALUE);
            ImportValidationManager.AddImportRule(
                new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_VALUE, ValidationCodes.ImportCustomListValueMaxLength);
            ImportValidationManager.AddImportRule(
                new ImportRuleHandler(CustomListValueTypeBlank), Severity.Error, PROPERTY_TYPE);
            ImportValidationManager.AddImportRule(
                new ImportRuleHandler(CustomListValueNumberInvalid), Severity.Error, PROPERTY_LISTINDEX);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(VerifyDuplicationWhileUpdateExisting), Severity.Error, PROPERTY_UPDATEVALUE, ImportAction.Update);
            ImportValidationManager.AddImportRule(
                new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_UPDATEVALUE, ImportAction.Update, ValidationCodes.ImportCustomListValueUpdateNameMaxLength);
        }

        /// <summary>
        /// The link checks run only when the base delete validation raised no error, so a delete
        /// that is already rejected leaves cards and items untouched.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformDeleteValidation(ICustomListValue entity)
        {
            var validationResults = new List<IValidationResult>(base.PerformDeleteValidation(entity));

            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                return validationResults;
            }

            // Both checks add warnings to the same list, and both edit the value lists of the
            // linked cards and items.
            ValidateRemovedCardLink(entity, validationResults);
            ValidateRemovedItemLink(entity, validationResults);

            return validationResults;
        }


        /// <summary>
        /// Null and empty text are both rejected.
        /// </summary>
        private bool ValidateValue(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueInvalidText;
                return false;
            }

            return true;
        }

        private bool CustomListValueTypeBlank(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueTypeBlank;
                return false;
            }

            // A blank column is reported separately from an unknown letter; in NZ, "S" fails here
            // as not found.
            if (CustomListTypeParse(value) == CustomListType.Invalid)
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueTypeNotFound;
                return false;
            }

            return true;
        }

        private bool CustomListValueNumberInvalid(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueNumberBlank;
                return false;
            }

            var indexValue = -1;
            var isNumeric = int.TryParse(value, out indexValue);
            if (!isNumeric)
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueNumberInvalid;
                return false;
            }

            // Only list numbers 1 to 3 pass. For example, "0" gives -1 and "4" gives 3, and both
            // fall outside the range 0 to 2.
            if (((indexValue - 1) < 0) || (indexValue - 1) > 2)
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueNumberInvalid;
                return false;
            }

            return true;
        }


        private bool VerifyDuplicationWhileUpdateExisting(ref string value, ImportRuleArgs e)
        {
            // Finds the value this row would update, and the rule passes when there is none.
            // GetItem does not read its settings argument, so null is passed.
            var existedCustomListValue = GetItem(null);
            if (existedCustomListValue == null)
            {
                return true;
            }

            // A matched value needs a non-blank new name.
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.ImportDuplicateCustomListValueUpdateNameBlank;
                return false;
            }

            // The new name is checked against every value in the matched value's own list. It is
            // compared as given and is not cut to 30 characters.
            var existedValues = CompanyFile.Application.CreateService<API.Services.Entities.ICustomListValueService>(CompanyFile).GetValuesByList(existedCustomListValue.CustomListId);
            var updateName = value;
            if (existedValues.Any(x => x.Value == updateName))
            {
                e.Result.Code = ValidationCodes.InsertUpdateCustomListValueDuplicateIdentifier;
                return false;
            }

            return true;
        }

        private void ValidateRemovedCardLink(ICustomListValue entity, List<IValidationResult> result)
        {
            var cardService = CompanyFile.Application.CreateService<API.Services.Entities.ICardService>(CompanyFile);
            var customerCardIdList = new List<int>();

            foreach (ICard card in cardService.GetAllItems())
            {
                // Scans the card's value ids from the end and stops at the first match, so at most
                // one occurrence is removed per card.
                for (int i = card.CustomListValues.Count - 1; i >= 0; i--)
                {
                    if (card.CustomListValues[i] == entity.Id)
                    {
                        customerCardIdList.Add(card.Id);
                        card.CustomListValues.RemoveAt(i);
                        break;
                    }
                }
            }

            // The ids are joined into the message parameter as, for example, "12, 45". The object
            // initializer leaves the result with Warning severity.
            if (customerCardIdList.Count > 0)
            {
                result.Add(new ValidationResult(ValidationCodes.ImportCustomListValueAssignedToCard, Severity.Error) { Severity = Severity.Warning, Parameters = new object[] { string.Join(", ", customerCardIdList.Select(x => x.ToString()).ToArray()) } });
            }
        }

        /// <summary>
        /// Runs the same scan and warning as the card check, over every item.
        /// </summary>
        private void ValidateRemovedItemLink(ICustomListValue entity, List<IValidationResult> result)
        {
            var itemService = CompanyFile.Application.CreateService<API.Services.Entities.IItemService>(CompanyFile);
            var itemIdList = new List<int>();

            foreach (IItem item in itemService.GetAllItems())
            {
                for (int i = item.CustomListValues.Count - 1; i >= 0; i--)
                {
                    if (item.CustomListValues[i] == entity.Id)
                    {
                        itemIdList.Add(item.Id);
                        item.CustomListValues.RemoveAt(i);
                        break;
                    }
                }
            }

            if (itemIdList.Count > 0)
            {
                result.Add(new ValidationResult(ValidationCodes.ImportCustomListValueAssignedToItem, Severity.Error) { Severity = Severity.Warning, Parameters = new object[] { string.Join(", ", itemIdList.Select(x => x.ToString()).ToArray()) } });
            }
        }


        /// <summary>
        /// Uses the same letter-to-type mapping as the formatter's parser, so keep the two in step
        /// when adding letters.
        /// </summary>
        private API.Entities.CustomListType CustomListTypeParse(string value)
        {
            ComplianceRegion complianceRegion = CompanyFile.ProductProfile.ComplianceRegion;
            switch (value.ToUpper())
            {
                case "I":
                    return API.Entities.CustomListType.Inventory;
                case "C":
                    return API.Entities.CustomListType.Card;
                case "S":
                    if (complianceRegion != ComplianceRegion.NZ)
                    {
                        return API.Entities.CustomListType.Sale;
                    }

                    return API.Entities.CustomListType.Invalid;
                case "V":
                    if (complianceRegion == ComplianceRegion.NZ)
                    {
                        return API.Entities.CustomListType.Sale;
                    }

                    return API.Entities.CustomListType.Invalid;

                case "E":
                    return API.Entities.CustomListType.Employee;
                case "P":
                    return API.Entities.CustomListType.Project;
            }

            return API.Entities.CustomListType.Invalid;
        }

        /// <summary>
        /// Converts the one-based list number to zero-based, so "2" gives 1. Blank text returns -1.
        /// Non-numeric text returns 0, because int.TryParse sets its out argument to 0 on failure.
        /// </summary>
        private int ParseCustomListIndex(string value)
        {
            int parseValue = -1;
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, out parseValue))
            {
                return parseValue - 1;
            }

            return parseValue;
        }

        /// <summary>
        /// Passes the service's current records, mappings and mode to the formatter, which fills
        /// the entity column by column.
        /// </summary>
        protected override ICustomListValue SetEntity(ICustomListValue entity)
        {
            return Formatter.SetEntity(entity, Records, Mappings, Mode);
        }
    }
}
