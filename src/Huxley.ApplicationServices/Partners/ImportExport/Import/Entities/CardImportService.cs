/*
 * Imports customer cards. A CardCustomerValidationHelper is built when the import rules are added;
 * it registers the shared card rules, finds or creates each record's card, and is refreshed after
 * every fetch. This service adds warning rules that restore defaults for the late-payment charge
 * and price level, turn salesperson name or ID columns into a salesperson card's Id, and cap memo
 * length. The two salesperson rules rewrite each other's column. After an insert that sets
 * InsertedEntity, a balance-and-history record is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// ICardImportService service implementation class.
	/// </summary>
	[RegisterProfiledType(typeof(ICardImportService), ProductCode.Standard, ComplianceRegion.Global)]
	public class CardImportService : ImportService<ICard, IIntCardService>, ICardImportService
	{
		/// <summary>
		/// Assigned only in AddImportRules, so OnAfterFetchRecord, GetItem and GetNewItem depend on
		/// that method having run first.
		/// </summary>
		private CardCustomerValidationHelper _helper;

		private const string PROPERTY_IS_VISIBLE = "IsVisible";
		private const string PROPERTY_CHARGE_LATEPAY = "ChargeForLatePayment";
		private const string PROPERTY_PRICE_LEVEL = "PriceLevelId";
		private const string PROPERTY_SALES_NAME = "SalesPersonName";
		private const string PROPERTY_SALES_ID = "SalesPersonId";
		private const string PROPERTY_MEMO = "Memo";

		/// <summary>
		/// Caches each raw name's salesperson Id, or null when none matched, so repeated names skip
		/// the query; entries live as long as this instance.
		/// </summary>
		private Dictionary<string, int?> _salesPersonCache = new Dictionary<string, int?>();

		/// <summary>
		/// Initializes a new instance of the <see cref="CardImportService"/> class.
		/// </summary>
		public CardImportService(API.Core.ICompanyFile cf)
			: base(cf)
		{
			// The flags combine with |, so update-or-add, add-only and flexible duplicate handling
			// are all accepted, with cards identified by card ID or by name.
			this.AcceptableMode = DuplicateCheckMode.UpdateMatchOrAdd | DuplicateCheckMode.AddOnly | DuplicateCheckMode.Flexible;
			this.AcceptableIdentifyBy = IdentifyBy.CardId | IdentifyBy.Name;
		}

		protected override void OnAfterFetchRecord()
		{
			// Hands the helper the current record's state after every fetch.
			_helper.InitHelper(IdentifyBy, Mode, Mappings, Records, ValidationResults);
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <returns></returns>
		protected override ICard GetItem(ImportSettings settings)
		{
			return _helper.GetItem();
		}

		/// <summary>
		/// Gets a new item.
		/// </summary>
		/// <returns></returns>
		protected override ICard GetNewItem()
		{
			// OnItemCreated runs only for a non-null card; null passes through unchanged.
			ICard card = _helper.GetNewItem();
			if (card != null)
			{
				OnItemCreated(card);
			}

			return card;
		}


		/// <summary>
		/// Gets the formatter.
		/// </summary>
		/// <returns></returns>
		protected override IEntityFormatter<ICard> GetFormatter()
		{
			return new CardFormatter(this.CompanyFile, this.Cache);
		}

		/// <summary>
		/// Gets the acceptable mode for the specified identify by.
		/// </summary>
		/// <param name="identifyBy">The identify by.</param>
		/// <returns></returns>
		public override DuplicateCheckMode GetAcceptableMode(IdentifyBy identifyBy)
		{
			return CardValidationHelper.GetAcceptableMode(identifyBy);
		}

		protected override void InsertItem(ICard entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
		{
			// A balance-and-history record for the new card's Id follows only when the base insert
			// leaves InsertedEntity set.
			base.InsertItem(entity, out validationResults, suppressChanges);

			if (InsertedEntity != null)
			{
				CompanyFile.Application.CreateService<ICardBalanceAndHistoryService>(CompanyFile)
					.CreateItem(InsertedEntity.Id);
			}
		}

		protected override bool SuppressValidationWarning(IValidationResult validationResult)
		{
			// Only the IsVisible result with this one code is suppressed.
			if (validationResult.PropertyName == PROPERTY_IS_VISIBLE && validationResult.Code == ValidationCodes.InvalidColumn_CardIsvisible_Set_Requires_CompanyFile_V1)
				return true;

			return false;
		}

		public override IEnumerable<IImportExportPropertyInfo> GetProperties()
		{
			// Restricts the offered properties to attributes starting with Card_ or CustomerCard_.
			return base.GetProperties().Where(x => x.Attribute.StartsWith(new string[] { "Card_", "CustomerCard_" }));
		}

		protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
		{
			return CardValidationHelper.GetRequiredProperties(identifyBy);
		}

		protected override void AddImportRules()
		{
			// The helper must exist before its rules are added, and its rules register ahead of
			// the warning rules below.
			_helper = new CardCustomerValidationHelper(CompanyFile, ImportValidationManager, this.Cache);
			_helper.InitializeCardRules();

			this.ImportValidationManager.AddImportRule(ValidateChargeLatePay, Severity.Warning, PROPERTY_CHARGE_LATEPAY);
			this.ImportValidationManager.AddImportRule(ValidatePriceLevelID, Severity.Warning, PROPERTY_PRICE_LEVEL);
			this.ImportValidationManager.AddImportRule(ValidateSalesPersonName, Severity.Warning, PROPERTY_SALES_NAME);
			this.ImportValidationManager.AddImportRule(ValidateSalesPersonId, Severity.Warning, PROPERTY_SALES_ID);
			this.ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_MEMO, ValidationCodes.ImportWarning_CardMemoExceedsMaxLen_SetToNull_V1);
		}

		private bool ValidateChargeLatePay(ref string value, ImportRuleArgs e)
		{
			// New cards fall back to the Default parameter, or "0" if it is absent; existing cards
			// fall back to an empty string. Empty input takes the fallback without a warning.
			string defaultValue = e.ExistingEntity == null ? e.Rule.Parameters.GetFirstValueByName("Default", "0") : "";
			if (string.IsNullOrEmpty(value))
			{
				value = defaultValue;
				return true;
			}

			// The bounds default to 0 and 99.99. A value such as "150" falls outside them, takes
			// the fallback and returns false, with a code chosen by whether the card already
			// exists.
			double min = e.Rule.Parameters.GetFirstValueByName<double>("Min", 0);
			double max = e.Rule.Parameters.GetFirstValueByName<double>("Max", 99.99);
			if (!value.IsInRange(min, max))
			{
				value = defaultValue;
				e.Result.Code = e.ExistingEntity != null ? ValidationCodes.VDataValueNotChanged_CardCLP_OutOfRange_DefaultRestored_V1 : ValidationCodes.ImportWarning_CardCLP_OutOfRange_DefaultRestored_V1;
				return false;
			}

			return true;
		}

		private bool ValidatePriceLevelID(ref string value, ImportRuleArgs e)
		{
			string defaultValue = e.ExistingEntity == null ? e.Rule.Parameters.GetFirstValueByName("Default", "0") : "";
			if (string.IsNullOrEmpty(value))
			{
				value = defaultValue;
				return true;
			}

			// "2.5" fails here. "7" or "-1" pass this check but fail the default pattern, which
			// allows a single digit from 0 to 6, and they get a different code.
			if (!value.IsInteger())
			{
				value = defaultValue;
				e.Result.Code = ValidationCodes.VDataValueNotChanged_CardPriceLevel_OutOfRange_DefaultRestored_V1;
				return false;
			}

            if (!Regex.IsMatch(value, e.Rule.Parameters.GetFirstValueByName("Pattern", "^[0-6]$")))
			{
				value = defaultValue;
				e.Result.Code = ValidationCodes.ImportWarning_CardValue_Invalid_DefaultRestored_V1;
				return false;
			}

			return true;
		}
       
        private bool ValidateSalesPersonName(ref string value, ImportRuleArgs e)
        {
            // we only do nothing if there is nothing in SalesPersonName
            if (!string.IsNullOrEmpty(value))
            {
                // "*None" in the SalesPersonId column counts as no ID.
                string salesPersonId = GetRecordValue(PROPERTY_SALES_ID, "");

                if (salesPersonId == "*None")
                {
                    salesPersonId = string.Empty;
                }

                
                // A resolved name wins only when no ID was given; for example, "Smith, John"
                // matching card 42 becomes "42". Otherwise the ID column decides.
                int? salesPersonCardId = GetSalesPersonCardIdByName(value);
                if (salesPersonCardId != null && string.IsNullOrEmpty(salesPersonId))
                {
                    value = salesPersonCardId.Value.ToString();
                    return true;
                }

                var card = ((ICardService)this.Service).GetCardByIdentifier(salesPersonId);


                // An unknown or non-salesperson ID clears both the name and ID columns, yet the
                // rule returns true, so no warning is raised.
                if (card == null || card.Type != CardType.SalesPerson)
                {
                    value = "";
                    SetRecordValue(PROPERTY_SALES_ID, "");
                    return true;
                }

                value = card.Id.ToString();
                return true;
            }

            return true;
            
        }

        /// <summary>
        /// Skips empty and "*None". A valid salesperson identifier becomes the card's Id and is
        /// copied into SalesPersonName; an invalid one clears both columns.
        /// </summary>
        private bool ValidateSalesPersonId(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value) && value != "*None")
            {
                var card = ((ICardService)this.Service).GetCardByIdentifier(value);
                if (card == null || card.Type != CardType.SalesPerson)
                {
                    value = "";
                    SetRecordValue(PROPERTY_SALES_NAME, "");
                    return true;
                }

                value = card.Id.ToString();
                SetRecordValue(PROPERTY_SALES_NAME, value);
                return true;
            }

            return true;
        }

        private int? GetSalesPersonCardIdByName(string value)
        {
            if(_salesPersonCache.ContainsKey(value))
            {
                return _salesPersonCache[value];
            }

            int? id = null;
            // Splits at the first comma only. "Smith, John" gives last name "Smith" and first name
            // " John", with its leading space; input with no comma gives an empty first name.
            var temp = value.Split(new [] { ',' }, 2);

            string firstName = temp.Length == 2 ? temp[1] : "";
            string lastName = temp[0];

            // SingleOrDefault over the SalesPerson matches gives null for none and throws for
            // several.
            var card = this.Service.GetCardsByName(firstName, lastName).SingleOrDefault(x=> x.Type == CardType.SalesPerson);

            if(card != null)  { id = card.Id; }
            // Null results are cached too, under the untouched input text.
            _salesPersonCache.Add(value, id);
            return id;  
        }
	}
}
