using System;
using System.Collections.Generic;
using System.Globalization;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.API.Repositories;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Services.ImportExport.Import.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using System.Linq;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using VALNEVIK.Huxley.ApplicationServices.Constants;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// Implements the service for importing Item entities
	/// </summary>
	[RegisterProfiledType(typeof(IItemImportService), ProductCode.Standard, ComplianceRegion.Generic)]
	public class ItemImportService : ImportService<IItem, IItemService>, IItemImportService
	{
		#region Constants

		/// <summary>
		/// These strings are the record keys passed to GetRecordValue, SetRecordValue and rule
		/// registration. Changing one changes which column is read.
		/// </summary>
		private const string PROPERTY_ITEMNUMBER = "ItemNumber";
		private const string PROPERTY_ITEMNAME = "ItemName";
		private const string PROPERTY_ITEMDESCRIPTION = "ItemDescription";
		private const string PROPERTY_USEITEMDESCRIPTIONONSALESPURCHASES = "UseItemDescriptionOnSalesPurchases";
		private const string PROPERTY_ISINACTIVE = "IsInactive";
		private const string PROPERTY_ISPURCHASED = "IsPurchased";
		private const string PROPERTY_BUYINGUNITOFMEASURE = "BuyingUnitOfMeasure";
		private const string PROPERTY_BUYTAXCODEID = "BuyTaxCodeId";
		private const string PROPERTY_DEFAULTREORDERQUANTITY = "DefaultReorderQuantity";
		private const string PROPERTY_NUMBERITEMSPERBUYINGUNIT = "NumberItemsPerBuyingUnit";
		private const string PROPERTY_RESTOCKINGALERTLEVEL = "RestockingAlertLevel";
		private const string PROPERTY_SUPPLIERID = "SupplierId";
		private const string PROPERTY_SUPPLIERITEMNUMBER = "SupplierItemNumber";
		private const string PROPERTY_STANDARDCOST = "StandardCost";
		private const string PROPERTY_ISSOLD = "IsSold";
		private const string PROPERTY_BASESELLINGPRICE = "BaseSellingPrice";
		private const string PROPERTY_SELLINGUNITOFMEASURE = "SellingUnitOfMeasure";
		private const string PROPERTY_SELLTAXCODEID = "SellTaxCodeId";
		private const string PROPERTY_ISINCLUSIVE = "IsInclusive";
		private const string PROPERTY_CALCSALESTAXON = "CalcSalesTaxOn";
		private const string PROPERTY_NUMBERITEMSPERSELLINGUNIT = "NumberItemsPerSellingUnit";
		private const string PROPERTY_QUANTITY_BREAK1 = "QuantityBreak1";
		private const string PROPERTY_QUANTITY_BREAK2 = "QuantityBreak2";
		private const string PROPERTY_QUANTITY_BREAK3 = "QuantityBreak3";
		private const string PROPERTY_QUANTITY_BREAK4 = "QuantityBreak4";
		private const string PROPERTY_QUANTITY_BREAK5 = "QuantityBreak5";

		private const string PROPERTY_PRICELEVELA_BREAK1 = "PriceLevelABreak1";
		private const string PROPERTY_PRICELEVELB_BREAK1 = "PriceLevelBBreak1";
		private const string PROPERTY_PRICELEVELC_BREAK1 = "PriceLevelCBreak1";
		private const string PROPERTY_PRICELEVELD_BREAK1 = "PriceLevelDBreak1";
		private const string PROPERTY_PRICELEVELE_BREAK1 = "PriceLevelEBreak1";
		private const string PROPERTY_PRICELEVELF_BREAK1 = "PriceLevelFBreak1";

		private const string PROPERTY_PRICELEVELA_BREAK2 = "PriceLevelABreak2";
		private const string PROPERTY_PRICELEVELB_BREAK2 = "PriceLevelBBreak2";
		private const string PROPERTY_PRICELEVELC_BREAK2 = "PriceLevelCBreak2";
		private const string PROPERTY_PRICELEVELD_BREAK2 = "PriceLevelDBreak2";
		private const string PROPERTY_PRICELEVELE_BREAK2 = "PriceLevelEBreak2";
		private const string PROPERTY_PRICELEVELF_BREAK2 = "PriceLevelFBreak2";

		private const string PROPERTY_PRICELEVELA_BREAK3 = "PriceLevelABreak3";
		private const string PROPERTY_PRICELEVELB_BREAK3 = "PriceLevelBBreak3";
		private const string PROPERTY_PRICELEVELC_BREAK3 = "PriceLevelCBreak3";
		private const string PROPERTY_PRICELEVELD_BREAK3 = "PriceLevelDBreak3";
		private const string PROPERTY_PRICELEVELE_BREAK3 = "PriceLevelEBreak3";
		private const string PROPERTY_PRICELEVELF_BREAK3 = "PriceLevelFBreak3";

		private const string PROPERTY_PRICELEVELA_BREAK4 = "PriceLevelABreak4";
		private const string PROPERTY_PRICELEVELB_BREAK4 = "PriceLevelBBreak4";
		private const string PROPERTY_PRICELEVELC_BREAK4 = "PriceLevelCBreak4";
		private const string PROPERTY_PRICELEVELD_BREAK4 = "PriceLevelDBreak4";
		private const string PROPERTY_PRICELEVELE_BREAK4 = "PriceLevelEBreak4";
		private const string PROPERTY_PRICELEVELF_BREAK4 = "PriceLevelFBreak4";

		private const string PROPERTY_PRICELEVELA_BREAK5 = "PriceLevelABreak5";
		private const string PROPERTY_PRICELEVELB_BREAK5 = "PriceLevelBBreak5";
		private const string PROPERTY_PRICELEVELC_BREAK5 = "PriceLevelCBreak5";
		private const string PROPERTY_PRICELEVELD_BREAK5 = "PriceLevelDBreak5";
		private const string PROPERTY_PRICELEVELE_BREAK5 = "PriceLevelEBreak5";
		private const string PROPERTY_PRICELEVELF_BREAK5 = "PriceLevelFBreak5";
		
		private const string PROPERTY_ISINVENTORIED = "IsInventoried";
		private const string PROPERTY_DEFAULTSELLLOCATIONID = "DefaultSellLocationId";
		private const string PROPERTY_DEFAULTRECEIVELOCATIONID = "DefaultReceiveLocationId";
		private const string PROPERTY_CUSTOMFIELD_VALUE1 = "CustomFieldValue1";
		private const string PROPERTY_CUSTOMFIELD_VALUE2 = "CustomFieldValue2";
		private const string PROPERTY_CUSTOMFIELD_VALUE3 = "CustomFieldValue3";
		private const string PROPERTY_CUSTOMLIST_VALUE1 = "CustomListValue1";
		private const string PROPERTY_CUSTOMLIST_VALUE2 = "CustomListValue2";
		private const string PROPERTY_CUSTOMLIST_VALUE3 = "CustomListValue3";

		private const string PROPERTY_ASSETACCOUNTID = "AssetAccountId";
		private const string PROPERTY_COSTOFSALESACCOUNTID = "CostOfSalesAccountId";
		private const string PROPERTY_INCOMEACCOUNTID = "IncomeAccountId";

		/// <summary>
		/// The order of these names sets the order in which cleared columns are listed in the
		/// warning.
		/// </summary>
		private static readonly string[] BUYING_RELATED_PROPERTIES = new string[]
		{
			PROPERTY_SUPPLIERID,
			PROPERTY_SUPPLIERITEMNUMBER,
			PROPERTY_BUYTAXCODEID,
			PROPERTY_DEFAULTREORDERQUANTITY,
			PROPERTY_BUYINGUNITOFMEASURE,
			PROPERTY_NUMBERITEMSPERBUYINGUNIT,
			PROPERTY_DEFAULTREORDERQUANTITY,
			PROPERTY_STANDARDCOST
		};

		private static readonly string[] SELLING_RELATED_PROPERTIES = new string[]
		{            
			PROPERTY_BASESELLINGPRICE,
            PROPERTY_SELLINGUNITOFMEASURE,
			PROPERTY_SELLTAXCODEID,
			PROPERTY_NUMBERITEMSPERSELLINGUNIT,
			PROPERTY_QUANTITY_BREAK1,
			PROPERTY_QUANTITY_BREAK2,
			PROPERTY_QUANTITY_BREAK3,
			PROPERTY_QUANTITY_BREAK4,
			PROPERTY_QUANTITY_BREAK5,
			PROPERTY_PRICELEVELA_BREAK1,
			PROPERTY_PRICELEVELA_BREAK2,
			PROPERTY_PRICELEVELA_BREAK3,
			PROPERTY_PRICELEVELA_BREAK4,
			PROPERTY_PRICELEVELA_BREAK5,
			PROPERTY_PRICELEVELB_BREAK1,
			PROPERTY_PRICELEVELB_BREAK2,
			PROPERTY_PRICELEVELB_BREAK3,
			PROPERTY_PRICELEVELB_BREAK4,
			PROPERTY_PRICELEVELB_BREAK5,
			PROPERTY_PRICELEVELC_BREAK1,
			PROPERTY_PRICELEVELC_BREAK2,
			PROPERTY_PRICELEVELC_BREAK3,
			PROPERTY_PRICELEVELC_BREAK4,
			PROPERTY_PRICELEVELC_BREAK5,
			PROPERTY_PRICELEVELD_BREAK1,
			PROPERTY_PRICELEVELD_BREAK2,
			PROPERTY_PRICELEVELD_BREAK3,
			PROPERTY_PRICELEVELD_BREAK4,
			PROPERTY_PRICELEVELD_BREAK5,
			PROPERTY_PRICELEVELE_BREAK1,
			PROPERTY_PRICELEVELE_BREAK2,
			PROPERTY_PRICELEVELE_BREAK3,
			PROPERTY_PRICELEVELE_BREAK4,
			PROPERTY_PRICELEVELE_BREAK5,
			PROPERTY_PRICELEVELF_BREAK1,
			PROPERTY_PRICELEVELF_BREAK2,
			PROPERTY_PRICELEVELF_BREAK3,
			PROPERTY_PRICELEVELF_BREAK4,
			PROPERTY_PRICELEVELF_BREAK5
		};

		//Valid integers for calcsalestaxon
		private static readonly int[] VALID_CALCSALETAXON = new int[] { 0, 3, 4, 5, 6, 7, 8, 9 };

		/// <summary>
		/// The count of six price levels has no constant. It is written as 6 in SetEntity,
		/// AddImportRules and ClearPriceLevelRecordValueForQuantityBreak.
		/// </summary>
		private static readonly int MAX_QUANTITY_BREAK = 5;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemImportService"/> class.
		/// </summary>
		/// <param name="cf">The company file on which to process the import</param>
		public ItemImportService(VALNEVIK.Huxley.API.Core.ICompanyFile cf) : base(cf)
		{
			// Duplicates are rejected with a code, and existing items are identified by
			// identifier. GetItem resolves them through ItemNumber.
			AcceptableMode = DuplicateCheckMode.RejectWithCode;
			AcceptableIdentifyBy = IdentifyBy.Identifier;
		}

		/// <summary>
		/// Gets the formatter for this import source
		/// </summary>
		/// <returns>A new instance of ItemFormatter</returns>
		protected override IEntityFormatter<IItem> GetFormatter()
		{
			// The formatter shares this import's Cache.
			return new ItemFormatter(Cache);
		}

		/// <summary>
		/// Called when a new item is created. Used to set defaults on new item creation.
		/// </summary>
		/// <param name="item">The new item</param>
		protected override void OnItemCreated(IItem item)
		{
			base.OnItemCreated(item);

			// (POR-744) Item Description cannot be null because the service base has an open issue with null check.
			if (item.ItemDescription == null)
				item.ItemDescription = StringConstants.Empty;
		}


		/// <summary>
		/// Sets the given entity to the the current context.
		/// </summary>
		/// <param name="entity">The entity with the new values</param>        
		protected override IItem SetEntity(IItem entity)
		{
			// Base processing runs first, and the checks below act on the instance it returns.
			entity = base.SetEntity(entity);

			// Price matrix generation is skipped for Essentials
			// and only done if the item is being created
			if (CompanyFile.ProductProfile.ProductCode == ProductCode.Essentials ||
			    !entity.IsNew)
				return entity;

			// For a new sold item with an empty matrix, one row per price level 1 to 6 is seeded
			// at quantity 0 with the base selling price. A base of 12.50 gives six rows at 12.50,
			// and a null base gives 0.
			if (entity.IsSold && !entity.SoldItem.PriceMatrix.Any())
			{
				for (var i = 1; i <= 6; i++)
				{
					var row = Service.GetNewSoldItemPriceMatrixLineForSoldItem();
					row.PriceLevelId = i;
					row.Quantity = 0;
					row.PriceForQuantity = entity.SoldItem.BaseSellingPrice.GetValueOrDefault();
					entity.SoldItem.PriceMatrix.Add(row);
				}
			}

			return entity;
		}

		/// <summary>
		/// Gets the item the import data is referring to.
		/// </summary>
		/// <param name="settings">The settings used for the import.</param>
		/// <returns>The entity corresponding to the current row</returns>
		protected override IItem GetItem(ImportSettings settings)
		{
			var itemService = CompanyFile.Application.CreateService<IItemService>(CompanyFile);

			var itemNumber = GetRecordValue(PROPERTY_ITEMNUMBER);
			// With no item number, no lookup is made and null is returned.
			if (!string.IsNullOrEmpty(itemNumber))
				return itemService.GetItemByNumber(itemNumber);

			return null;
		}

		/// <summary>Gets the codes which should reject the entire record, regardless of which fields are in error.</summary>
		/// <returns>
		/// An IEnumerable{ValidationCodes}
		/// </returns>
		/// <param name="entity">The entity.</param>
		protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IItem entity)
		{
			// ItemCodeInUse rejects the whole record, whichever field raised it.
			return new[] { ValidationCodes.ItemCodeInUse };
		}

		/// <summary>
		/// Add import rules used to pre-process the data being imported.
		/// </summary>
		protected override void AddImportRules()
		{
			// Item number
			// Required
			ImportValidationManager.AddImportRule(CommonImportRules.IsEmpty, Severity.Reject, PROPERTY_ITEMNUMBER, ValidationCodes.ItemItemNumberRequired);

			// Maximum length, otherwise the row will be rejected
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Reject, PROPERTY_ITEMNUMBER, ValidationCodes.ItemItemNumberTooLong);

			// Item name
			// Replaces nulls and empty values
			ImportValidationManager.AddImportRule(CommonImportRules.ReplaceNullOrEmpty, Severity.Warning, PROPERTY_ITEMNAME, ValidationCodes.ItemObjectReplaceNullOrEmpty);

			// Maximum length, otherwise the item name will be truncated
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_ITEMNAME, ValidationCodes.ItemItemNameTooLong);

			// Standard cost
			ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_STANDARDCOST);
			ImportValidationManager.AddImportRule(ValidateStandardCostForPurchasedItem, Severity.Warning, PROPERTY_STANDARDCOST);

			// CostOfSalesAccountID cannot be null for a Purchased item, which must also be non-inventoried
			// The validation/truncation of the itemtype is done in ValidateBuyAcctIdForPurchasedItem
			ImportValidationManager.AddImportRule(IsValidAccount, Severity.Warning, PROPERTY_COSTOFSALESACCOUNTID);
			ImportValidationManager.AddImportRule(ValidateBuyAcctIdForPurchasedItem, Severity.Warning, PROPERTY_COSTOFSALESACCOUNTID);

			// Validate buying info must happen after validating the acctid, because if the acct is empty,
			// then the itemtype has to be 'StockItem' if IsPurchased is true (co-dependency between the two properties)
			ImportValidationManager.AddImportRule(ValidateBuyingInfoForPurchasedItem, Severity.Warning, PROPERTY_ISPURCHASED);

			// Cost of Sales Account cannot be null for a sold item and must be profit or loss account
			// The check for profit or loss account is in the validation file
			ImportValidationManager.AddImportRule(ValidateCostOfSalesAccountIdForSoldItem, Severity.Warning, PROPERTY_COSTOFSALESACCOUNTID);

			// Base selling price
			ImportValidationManager.AddImportRule(CommonImportRules.IsCurrency, Severity.Warning, PROPERTY_BASESELLINGPRICE, ValidationCodes.ItemInvalidAmount);
			ImportValidationManager.AddImportRule(ValidateBaseSellingPrice, Severity.Warning, PROPERTY_BASESELLINGPRICE);

			// Income account ID
			// The check for sold item validity is done at point of truncation
			ImportValidationManager.AddImportRule(IsValidAccount, Severity.Warning, PROPERTY_INCOMEACCOUNTID);
			ImportValidationManager.AddImportRule(ValidateIncomeAccountForSoldItem, Severity.Warning, PROPERTY_INCOMEACCOUNTID);

			// Fields related to a sold item - issue warning if they are present while IsSold is false
			ImportValidationManager.AddImportRule(ValidateSellingInfoForSoldItem, Severity.Warning, PROPERTY_ISSOLD);

			// Asset Account ID
			// For inventoried item, asset account must be a balance sheet account
			ImportValidationManager.AddImportRule(IsValidAccount, Severity.Warning, PROPERTY_ASSETACCOUNTID);
			// This is keyed to the IsInventoried column, although it checks the asset account on
			// the item.
			ImportValidationManager.AddImportRule(ValidateAssetAccountForInventoriedItem, Severity.Warning, PROPERTY_ISINVENTORIED);

			// Item description - exceeding length will result in the value being truncated
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_ITEMDESCRIPTION, ValidationCodes.ItemItemDescriptionTooLong);

			// Custom list validation
			ImportValidationManager.AddImportRule(IsValidCustomListValue, Severity.Warning, PROPERTY_CUSTOMLIST_VALUE1);
			ImportValidationManager.AddImportRule(IsValidCustomListValue, Severity.Warning, PROPERTY_CUSTOMLIST_VALUE2);
			ImportValidationManager.AddImportRule(IsValidCustomListValue, Severity.Warning, PROPERTY_CUSTOMLIST_VALUE3);

			// Custom fields - field length validation
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOMFIELD_VALUE1, ValidationCodes.ItemCustomFieldValue1StringMaxLength);
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOMFIELD_VALUE2, ValidationCodes.ItemCustomFieldValue1StringMaxLength);
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOMFIELD_VALUE3, ValidationCodes.ItemCustomFieldValue1StringMaxLength);

			// Supplier ID
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_SUPPLIERID, ValidationCodes.ItemSupplierIDTooLong);
			ImportValidationManager.AddImportRule(IsValidSupplier, Severity.Warning, PROPERTY_SUPPLIERID);

			// Supplier item number
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_SUPPLIERITEMNUMBER, ValidationCodes.ItemSupplierItemNumberTooLong);

			// Buy tax code ID
			// If party data gets supplied while IsPurchased == false, the party data gets ignored
			ImportValidationManager.AddImportRule(IsValidTaxCode, Severity.Reject, PROPERTY_BUYTAXCODEID);

			// Buying unit of measure
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_BUYINGUNITOFMEASURE, ValidationCodes.ItemBuyingUnitOfMeasureStringMaxLength);

			// Number items per buying unit
			ImportValidationManager.AddImportRule(DoubleMinValue, Severity.Warning, PROPERTY_NUMBERITEMSPERBUYINGUNIT);
			ImportValidationManager.AddImportRule(DoubleMaxValue, Severity.Warning, PROPERTY_NUMBERITEMSPERBUYINGUNIT);

			// Registered after the min and max checks, so it sees values they have already
			// replaced.
			ImportValidationManager.AddImportRule(ValidateNumItemsPerBuyingUnitItemType, Severity.Warning, PROPERTY_NUMBERITEMSPERBUYINGUNIT);
			ImportValidationManager.AddImportRule(ValidateNumItemsPerBuyingUnitPurchaseHistory, Severity.Warning, PROPERTY_NUMBERITEMSPERBUYINGUNIT);

			// Default reorder quantity
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_DEFAULTREORDERQUANTITY, ValidationCodes.ItemDefaultReorderQuantityDouble);

			// Restocking alert
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_RESTOCKINGALERTLEVEL, ValidationCodes.ItemRestockingAlertLevelDouble);

			// Selling unit of measure
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_SELLINGUNITOFMEASURE, ValidationCodes.ItemSellingUnitOfMeasureStringMaxLength);
			
			// If data is supplied while IsInclusive == false, the party data gets ignored (as per R31.3)
			ImportValidationManager.AddImportRule(IsValidTaxCode, Severity.Reject, PROPERTY_SELLTAXCODEID);

			// Calcsalestaxon
			ImportValidationManager.AddImportRule(ValidateCalcSalesTaxOn, Severity.Warning, PROPERTY_CALCSALESTAXON);

			// Number items per selling unit
			ImportValidationManager.AddImportRule(DoubleMinValue, Severity.Warning, PROPERTY_NUMBERITEMSPERSELLINGUNIT);
			ImportValidationManager.AddImportRule(DoubleMaxValue, Severity.Warning, PROPERTY_NUMBERITEMSPERSELLINGUNIT);

			ImportValidationManager.AddImportRule(ValidateNumItemsPerSellingUnitItemType, Severity.Warning, PROPERTY_NUMBERITEMSPERSELLINGUNIT);
			ImportValidationManager.AddImportRule(ValidateNumItemsPerSellingUnitSellHistory, Severity.Warning, PROPERTY_NUMBERITEMSPERSELLINGUNIT);

			// Quantity break structure: should not accept blanks or negative values (i.e. all values must be zero and above), 
			// and each succeeding quantity break must be greater than or equal to the preceding break, starting from the 2nd break.
			// For missing or invalid-formatted quantity break values:
			// - If it invalidates the 'ascending order' structure, the breaks will be emptied starting from the 1st break with invalid structure.
			// - If it does not invalidate the ascending order (e.g. the remaining breaks are empty or missing), the expected warning message is shown.
			// The 'ascending order' structure applies to both quantity break column(s) and their matching price level break values.
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_QUANTITY_BREAK1, ValidationCodes.ItemQuantityBreakDouble);
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_QUANTITY_BREAK2, ValidationCodes.ItemQuantityBreakDouble);
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_QUANTITY_BREAK3, ValidationCodes.ItemQuantityBreakDouble);
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_QUANTITY_BREAK4, ValidationCodes.ItemQuantityBreakDouble);
			ImportValidationManager.AddImportRule(CommonImportRules.IsDouble, Severity.Warning, PROPERTY_QUANTITY_BREAK5, ValidationCodes.ItemQuantityBreakDouble);
			ImportValidationManager.AddImportRule(ValidateQuantityBreak1, Severity.Warning, PROPERTY_QUANTITY_BREAK1);
			// Breaks 2 to 5 each get their own registration. The rule reads its break number back
			// from the property name.
			ImportValidationManager.AddImportRule(ValidateQuantityBreak2to5, Severity.Warning, PROPERTY_QUANTITY_BREAK2);
			ImportValidationManager.AddImportRule(ValidateQuantityBreak2to5, Severity.Warning, PROPERTY_QUANTITY_BREAK3);
			ImportValidationManager.AddImportRule(ValidateQuantityBreak2to5, Severity.Warning, PROPERTY_QUANTITY_BREAK4);
			ImportValidationManager.AddImportRule(ValidateQuantityBreak2to5, Severity.Warning, PROPERTY_QUANTITY_BREAK5);

			// Price level breakdown col IsCurrency
			for (var priceLevel = 1; priceLevel <= 6; priceLevel++)
				for (var quantityBreak = 1; quantityBreak <= 5; quantityBreak++)
				{
					// Six price levels by five breaks gives 30 IsCurrency rules.
					var propertyName = ItemFormatter.GetPriceLevelBreakProperty(priceLevel, quantityBreak);
					ImportValidationManager.AddImportRule(CommonImportRules.IsCurrency, Severity.Warning, propertyName, ValidationCodes.ItemInvalidAmount);
				}

			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_ISINACTIVE, ValidationCodes.ItemIsInactiveStringMaxLength);

			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_DEFAULTSELLLOCATIONID, ValidationCodes.ItemDefaultSellLocationIdStringMaxLength);
			ImportValidationManager.AddImportRule(IsValidLocation, Severity.Warning, PROPERTY_DEFAULTSELLLOCATIONID);

			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_DEFAULTRECEIVELOCATIONID, ValidationCodes.ItemDefaultSellLocationIdStringMaxLength);
			ImportValidationManager.AddImportRule(IsValidLocation, Severity.Warning, PROPERTY_DEFAULTRECEIVELOCATIONID);
		}

		#region import rules

		/// <summary>Checks for Standard Cost isCurrency </summary>
		/// <param name="value">The default value to use if the value does not pass the validity test</param>
		/// <param name="e">Arguments to pass in to the evaluator</param>
		/// <returns></returns>
		private bool IsCurrency(ref string value, ImportRuleArgs e)
		{
			// Acts only for StandardCost, and other properties pass unchecked. An invalid cost
			// becomes "0", and the common rule's code is overridden.
			if (e.Rule.PropertyName == PROPERTY_STANDARDCOST)
				if (!CommonImportRules.IsCurrency(ref value, e))
				{
					// Replace value by default and overwrite validation code
					value = "0";
					e.Result.Code = ValidationCodes.ItemStandardCostInvalidValue;
					return false;
				}
			return true;
		}

		/// <summary>
		/// Tests a double to see if is not less than the lower bound
		/// </summary>
		/// <param name="value">The default value to use if the value does not pass the validity test</param>
		/// <param name="e">Arguments to pass in to the evaluator</param>
		/// <returns>True if the value passed is not less than the lower bound, or if no value is given</returns>
		private bool DoubleMinValue(ref string value, ImportRuleArgs e)
		{
			double testValue = 0;
			double lowerBound = 0;

			if (string.IsNullOrEmpty(value))
				return true;

			if (!double.TryParse(value, out testValue))
			{
				// Unparseable text becomes "1". Only the two per-unit properties get their own
				// code, and other properties keep the rule's default code.
				value = "1";

				switch (e.Rule.PropertyName)
				{
					// R14.1 item number is no longer an int
					case PROPERTY_NUMBERITEMSPERBUYINGUNIT:
						e.Result.Code = ValidationCodes.ItemNumberItemBuyingUnitInvalidValue;
						break;

					case PROPERTY_NUMBERITEMSPERSELLINGUNIT:
						e.Result.Code = ValidationCodes.ItemNumberItemSellingUnitInvalidValue;
						break;
				}

				return false;
			}

			if (e.Rule.Parameters != null)
			{
				// The bound is the rule's first parameter, and if it does not parse no range check
				// applies. With bound 1, "0.5" becomes "1".
				if (double.TryParse(e.Rule.Parameters.FirstOrDefault().Value, out lowerBound))
					if (testValue < lowerBound)
					{
						value = "1";

						switch (e.Rule.PropertyName)
						{
							case PROPERTY_NUMBERITEMSPERBUYINGUNIT:
								e.Result.Code = ValidationCodes.ItemNumberItemBuyingUnitInvalidValue;
								break;

							case PROPERTY_NUMBERITEMSPERSELLINGUNIT:
								e.Result.Code = ValidationCodes.ItemNumberItemSellingUnitInvalidValue;
								break;
						}

						return false;
					}
			}
			return true;
		}

		/// <summary>
		/// Tests a double to see if it is not greater than the upper bound
		/// </summary>
		/// <param name="value">The default value to use if the value does not pass the validity test</param>
		/// <param name="e">Arguments to pass in to the evaluator</param>
		/// <returns>True if the value passed is not greater than the upper bound, or if no value is given</returns>
		private bool DoubleMaxValue(ref string value, ImportRuleArgs e)
		{
			double testValue = 0;
			double upperBound = 0;

			if (string.IsNullOrEmpty(value))
				return true;

			if (!double.TryParse(value, out testValue))
			{
				value = "1";

				switch (e.Rule.PropertyName)
				{
					// R14.1 item number is no longer an int
					case PROPERTY_NUMBERITEMSPERBUYINGUNIT:
						e.Result.Code = ValidationCodes.ItemNumberItemBuyingUnitInvalidValue;
						break;

					case PROPERTY_NUMBERITEMSPERSELLINGUNIT:
						e.Result.Code = ValidationCodes.ItemNumberItemSellingUnitInvalidValue;
						break;
				}

				return false;
			}

			if (e.Rule.Parameters != null)
			{
				// An out-of-range value becomes "1", not the bound. With bound 1000, "1500"
				// becomes "1".
				if (double.TryParse(e.Rule.Parameters.FirstOrDefault().Value, out upperBound))
					if (testValue > upperBound)
					{
						value = "1";

						switch (e.Rule.PropertyName)
						{
							case PROPERTY_NUMBERITEMSPERBUYINGUNIT:
								e.Result.Code = ValidationCodes.ItemNumberItemBuyingUnitInvalidValue;
								break;

							case PROPERTY_NUMBERITEMSPERSELLINGUNIT:
								e.Result.Code = ValidationCodes.ItemNumberItemSellingUnitInvalidValue;
								break;
						}

						return false;
					}
			}

			return true;
		}

		/// <summary>
		/// Tests the presence of a supplied tax code, and if supplied, whether it 
		/// exists in the tax code list or not
		/// </summary>
		/// <param name="value">The default value to use if the value does not pass the validity test</param>
		/// <param name="e">Arguments to pass in to the evaluator</param>
		/// <returns>True if the tax code is not empty and if it is supplied, it actually exists</returns>
		private bool IsValidTaxCode(ref string value, ImportRuleArgs e)
		{
			// Tax code exists
			if (!string.IsNullOrEmpty(value))
			{
				var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
				var taxCode = taxCodeHelper.GetTaxCodeByCode(value);

				if (taxCode == null)
				{
					value = string.Empty;

					switch (e.Rule.PropertyName)
					{
						case PROPERTY_BUYTAXCODEID:
							e.Result.Code = ValidationCodes.ItemBuyTaxCodeIdInvalid;
							break;

						case PROPERTY_SELLTAXCODEID:
							e.Result.Code = ValidationCodes.ItemSellTaxCodeIdInvalid;
							break;
					}
					return false;
				}
				// The code is replaced by the tax code Id, so later processing receives an Id
				// rather than the code text.
				value = taxCode.Id.ToString();
			}
			// Tax code is empty
			else
			{
				switch (e.Rule.PropertyName)
				{
					case PROPERTY_BUYTAXCODEID:
						if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ISPURCHASED)))
							e.Result.Code = ValidationCodes.ItemPartyRelatedDataIgnored;
						break;

					case PROPERTY_SELLTAXCODEID:
						if (!string.IsNullOrEmpty(GetRecordValue(PROPERTY_ISSOLD)))
							e.Result.Code = ValidationCodes.ItemPartyRelatedDataIgnored;
						break;
				}
				// An empty code always returns false. ItemPartyRelatedDataIgnored is set only when
				// the matching IsPurchased or IsSold column has a value.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tests if a supplied supplier exists or not
		/// </summary>
		/// <param name="value">The default value to use if the value does not pass the validity test</param>
		/// <param name="e">Arguments to pass in to the evaluator</param>
		/// <returns>True if no supplier is given or the supplier exists</returns>
		private bool IsValidSupplier(ref string value, ImportRuleArgs e)
		{
			if (!string.IsNullOrEmpty(value))
			{
                var supplierName = value;
                

                // Individuals match on "Name, Name2", for example "Smith, Jo", and companies on
                // CompanyName. Matching is exact and case-sensitive.
                bool Selector(ICardLookup c) => c.Type == CardType.Supplier &&
                                                  (c.IsIndividual ? c.Name + ", " + c.Name2 : c.CompanyName) == supplierName;

                // Two supplier cards with the same display name make SingleOrDefault throw.
                var supplier = Cache.GetItemList<ICardLookup>().SingleOrDefault(Selector);

                if (supplier == null)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.ItemSupplierInvalid;
                    return false;
                }

                // The supplier name is replaced by the card Id.
                value = supplier.Id.ToString();
			}
			return true;
		}

		/// <summary>
		/// Given a string containing an account identifier, checks that it
		/// is a valid account
		/// </summary>
		/// <param name="value">The default value to use if the value does not pass the validity test</param>
		/// <param name="e">Arguments to pass in to the evaluator</param>
		/// <returns></returns>
		private bool IsValidAccount(ref string value, ImportRuleArgs e)
		{
			if (!string.IsNullOrEmpty(value))
			{
				// Header accounts are refused here. On success value is replaced by the account
				// Id.
				ValidationCodes accountValidation = ValidateAccountNumber(ref value, false);
				if (accountValidation != ValidationCodes.None)
				{
					switch (e.Rule.PropertyName)
					{
						case PROPERTY_ASSETACCOUNTID:
							// ItemCannotBlank from ValidateAccountNumber covers both a header
							// account and a value that formats to empty. Both map to the header
							// code here.
							e.Result.Code = accountValidation == ValidationCodes.ItemAccountNotFound
                                                    ? ValidationCodes.ItemInvalidAssetAccount
                                                    : ValidationCodes.ItemAccountHeaderAssetOrIncomeAccount;
                            // A failed asset account also blanks IsInventoried. Later rules that
                            // test that column then treat the row as not inventoried, including
                            // ValidateCalcSalesTaxOn.
                            SetRecordValue(PROPERTY_ISINVENTORIED, string.Empty);
							break;

						case PROPERTY_COSTOFSALESACCOUNTID:
							e.Result.Code = accountValidation == ValidationCodes.ItemAccountNotFound
                                                    ? ValidationCodes.ItemInvalidCostOfSalesAccount
                                                    : ValidationCodes.ItemAccountHeaderAssetOrIncomeAccount;
                            // A failed cost of sales account also blanks IsPurchased.
                            // ValidateBuyingInfoForPurchasedItem, registered later, then strips
                            // the buying columns.
                            SetRecordValue(PROPERTY_ISPURCHASED, string.Empty);
							break;

						case PROPERTY_INCOMEACCOUNTID:
							e.Result.Code = accountValidation == ValidationCodes.ItemAccountNotFound
                                                    ? ValidationCodes.ItemInvalidIncomeAccount
                                                    : ValidationCodes.ItemAccountHeaderAssetOrIncomeAccount;
                            // A failed income account also blanks IsSold.
                            // ValidateSellingInfoForSoldItem and ValidateCalcSalesTaxOn then treat
                            // the row as not sold.
                            SetRecordValue(PROPERTY_ISSOLD, string.Empty);
							break;
					}
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Validates that the location identifier passed refers to an existing location,
		/// which can sell if the rule requires it.
		/// </summary>
		/// <param name="value">The value check</param>
		/// <param name="e">The importer source information</param>
		/// <returns>True if the value is a valid location, otherwise false</returns>
		private bool IsValidLocation(ref string value, ImportRuleArgs e)
		{
			if (string.IsNullOrEmpty(value))
			{
				return true;
			}
			
			var identifier = value;
			// Identifier matching is exact, and two locations with the same identifier make
			// SingleOrDefault throw.
			var location = e.CompanyFile.Application
											.CreateService<ILocationService>(e.CompanyFile)
											.GetAllItems()
											.SingleOrDefault(x => x.Identifier == identifier);

			if (location == null)
			{
				value = string.Empty;
				e.Result.Code = ValidationCodes.ItemLocationInvalid;
				return false;
			}

			RuleParameter canSell = e.Rule.Parameters
									.FirstOrDefault(x => x.Name.ToLower() == "cansell");
			// Only a "cansell" parameter whose value is "true", in any case, rejects a location
			// that cannot sell. Without that parameter any existing location passes.
			if (canSell.Name != null && canSell.Name.ToLower() == "cansell" && !location.CanSell && canSell.Value.ToLower() == "true")
			{
				value = string.Empty;
				e.Result.Code = ValidationCodes.ItemUnsellableLocationInvalid;
				return false;
			}
			
			// The identifier is replaced by the location Id.
			value = location.Id.ToString();
			return true;
		}

		/// <summary>
		/// Validates the account by looking at whether it exists in the company file
		/// </summary>
		/// <param name="value">The account number to validate</param>
		/// <param name="acceptHeaderAccount">Indicate whether to accept a header account</param>
		/// <returns>Whether the validation code should be None, ItemAccountNotFound or ItemCannotBlank</returns>
		private ValidationCodes ValidateAccountNumber(ref string value, bool acceptHeaderAccount)
		{
			// We should not perform account number/identifier validation for item in LE or above.
			string filteredValue = null;
			// Alphanumeric identifiers are looked up verbatim. Otherwise the value is reformatted
			// first, and a result that formats to empty returns ItemCannotBlank.
			if (UseAlphaAccountidentifier(CompanyFile))
			{
				filteredValue = value;
			}
			else
			{
				filteredValue = AccountUtility.GetFormattedAccountNumber(value);
			}

			if (string.IsNullOrEmpty(filteredValue))
			{
				// blank means user doens't want to specify income account (for non-TE), so no validation error if it's empty.
				value = StringConstants.Empty;
				return ValidationCodes.ItemCannotBlank;
			}

			var accountByIdentifier = Cache.GetItemList<IAccount>().GetAccountByIdentifier(filteredValue);
			if (accountByIdentifier != null)
			{
				// A header account gives the same ItemCannotBlank code as blank input, with value
				// emptied.
				if (!acceptHeaderAccount && accountByIdentifier.IsHeader)
				{
					value = StringConstants.Empty;
					return ValidationCodes.ItemCannotBlank;
				}
				value = accountByIdentifier.Id.ToString();
				return ValidationCodes.None;
			}
			value = StringConstants.Empty;
			return ValidationCodes.ItemAccountNotFound;
		}

		/// <summary>
		/// Validates that, if IsPurchased is True, the standard cost is a valid amount
		/// </summary>
		/// <param name="businessObject"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private bool ValidateStandardCostForPurchasedItem(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			if (item != null && item.IsPurchased)
			{
				// Reads the raw record value, so an empty cost column always passes this rule.
				var stdCost = GetRecordValue(PROPERTY_STANDARDCOST, StringConstants.Empty);
				if (string.IsNullOrEmpty(stdCost))
				{
					return true;
				}

				decimal value = 0m;
				// NumberStyles.Any in the current culture accepts currency symbols, parentheses
				// and thousands separators. A failure sets the item's StandardCost to zero.
				if (!decimal.TryParse(stdCost, NumberStyles.Any, null, out value))
				{
					item.PurchasedItem.StandardCost = decimal.Zero;
					e.Result.Code = ValidationCodes.ItemStandardCostInvalidValue;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Validates whether a purchased item is non-inventoried, and whether the costofsalesaccountid is not specified
		/// </summary>
		/// <param name="businessObject">The item to validate</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateBuyAcctIdForPurchasedItem(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			var result = true;

			if (item.IsPurchased && !item.IsInventoried)
			{
				// Null and zero both count as a missing account. The reject result is added in
				// addition to the Warning severity the rule was registered with.
				if (item.ExpenseAccountId.GetValueOrDefault(-1) <= 0)
				{
					item = e.CompanyFile.Application.CreateService<IItemService>(e.CompanyFile).MakePurchased(item, false);
					e.Results.Add(new ValidationResult(ValidationCodes.ItemPurchasedCostOfSaleAccountEmpty, Severity.Reject));
					result = false;
				}
			}

			return result;
		}
		
		/// <summary>
		/// Validates whether a sold item is inventoried, and if the acctid is not specified
		/// </summary>
		/// <param name="businessObject">The item to validate</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateCostOfSalesAccountIdForSoldItem(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			// Only items that are both sold and inventoried are checked here.
			if (item.IsSold && item.IsInventoried)
			{
				if (!item.CostOfSalesAccountId.HasValue || item.CostOfSalesAccountId.IsNew())
				{
					item = e.CompanyFile.Application.CreateService<IItemService>(e.CompanyFile).MakeSold(item, false);
					item.CostOfSalesAccountId = null;
					e.Results.Add(new ValidationResult(ValidationCodes.ItemSoldCostOfSaleAccountEmpty, Severity.Reject));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Validates whether a purchased item's buying party data (supplier, tax code) is not in the item
		/// if IsPurchased == false
		/// </summary>
		/// <param name="e">Import rule hook</param>
		/// <param name="value"></param>
		/// <returns></returns>
		private bool ValidateBuyingInfoForPurchasedItem(ref string value, ImportRuleArgs e)
		{
			var isPurchasedVal = GetRecordValue(PROPERTY_ISPURCHASED);
			if (string.IsNullOrEmpty(isPurchasedVal))
			{
				var buyingDataIgnored = new List<string>();
				// If IsPurchased is empty while SupplierId and StandardCost are filled, both are
				// cleared and reported as "SupplierId, StandardCost". DefaultReorderQuantity
				// appears twice in the array but is reported once, because the second pass finds
				// it already emptied.
				foreach (var property in BUYING_RELATED_PROPERTIES)
				{
					if (!string.IsNullOrEmpty(GetRecordValue(property)))
					{
						SetRecordValue(property, string.Empty);
						buyingDataIgnored.Add(property);
					}
				}

				if (buyingDataIgnored.Count > 0)
				{
					e.Result.Code = ValidationCodes.ItemBuyingPartyDataInvalid;
					e.Result.Parameters = new object[] { string.Join(", ", buyingDataIgnored.ToArray()) };
					return false;
				}
			}
	
			return true;
		}
		
		/// <summary>
		/// If there are any price matrix lines, then the base selling price must
		/// be the same as the price at the minimum price level and quantity.
		/// We only need to check this if the item is saleable.
		/// </summary>
		/// <param name="businessObject">The item to check</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateBaseSellingPrice(object businessObject, ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;

			if (!item.IsSold)
				return true;

			// Rows are ordered by lowest price level, then lowest quantity. For a seeded matrix
			// this picks the level 1 row at quantity 0.
			var lowestCostRow = item.SoldItem.PriceMatrix
				.OrderBy(x => x.PriceLevelId)
				.ThenBy(x => x.Quantity)
				.FirstOrDefault();

			if (lowestCostRow == null || lowestCostRow.PriceForQuantity == item.SoldItem.BaseSellingPrice)
				return true;

			// The row is brought into line with the base price, not the reverse. A null base price
			// sets it to 0.
			lowestCostRow.PriceForQuantity = item.SoldItem.BaseSellingPrice.GetValueOrDefault();
			e.Result.Code = ValidationCodes.ItemPriceMatrixBaseSellPriceMismatch;
			return false;
		}

		/// <summary>
		/// Validates that if an item is sold, the income account cannot be empty
		/// </summary>
		/// <param name="businessObject"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private bool ValidateIncomeAccountForSoldItem(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			var result = true;

			if (item.IsSold)
			{
				if (item.SellAcctId.GetValueOrDefault(-1) <= 0)
				{
					item = e.CompanyFile.Application.CreateService<IItemService>(e.CompanyFile).MakeSold(item, false);
					e.Results.Add(new ValidationResult(ValidationCodes.ItemSoldIncomeAccountEmpty, Severity.Reject));

					// This message will be shown after the DataOrFileIssue
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Validates that no selling info is in the item if IsSold is false
		/// </summary>
		/// <param name="value"></param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateSellingInfoForSoldItem(ref string value, ImportRuleArgs e)
		{
			var isSoldVal = GetRecordValue(PROPERTY_ISSOLD);
			if (string.IsNullOrEmpty(isSoldVal))
			{
				var sellingDataIgnored = new List<string>();
				// If IsSold is empty, every filled selling column is cleared and named in the
				// warning in the order of SELLING_RELATED_PROPERTIES.
				foreach (var property in SELLING_RELATED_PROPERTIES)
				{
					if (!string.IsNullOrEmpty(GetRecordValue(property)))
					{
						SetRecordValue(property, string.Empty);
						sellingDataIgnored.Add(property);
					}
				}

				if (sellingDataIgnored.Count > 0)
				{
					e.Result.Code = ValidationCodes.ItemSellingPartyDataInvalid;
					e.Result.Parameters = new object[] { string.Join(", ", sellingDataIgnored.ToArray()) };
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Validates that if the item is inventoried, its asset account is not empty
		/// </summary>
		/// <param name="businessObject"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private bool ValidateAssetAccountForInventoriedItem(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			if (item.IsInventoried)
			{
				// Unlike the sold and purchased account rules, this sets only the result code. The
				// failure keeps the Warning severity it was registered with.
				if (item.AssetAccountId.GetValueOrDefault(-1) <= 0)
				{
					item = e.CompanyFile.Application.CreateService<IItemService>(e.CompanyFile).MakeInventoried(item, false);
					// This message will be shown after the DataOrFileIssue
					e.Result.Code = ValidationCodes.ItemInventoriedAssetAccountEmpty;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Validates the num items per buying unit by checking if an inventoried purchased item exists
		/// </summary>
		/// <param name="businessObject">The item to validate</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateNumItemsPerBuyingUnitItemType(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			var purchasedItem = item.PurchasedItem;

			// NumberItemsPerBuyingUnit is kept only for items that are both purchased and
			// inventoried. Otherwise it is nulled and reported as ignored.
			if ((purchasedItem != null)
					&& (purchasedItem.NumberItemsPerBuyingUnit != null)
					&& ((item.IsPurchased == false) || (item.IsInventoried == false)))
			{
				purchasedItem.NumberItemsPerBuyingUnit = null;
				e.Result.Code = ValidationCodes.ItemNumberItemsPerBuyingUnitIgnored;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Validates the purchase history of an item against the num items per buying unit
		/// in the data provided
		/// </summary>
		/// <param name="value">The default value to be used if the input data is invalid</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateNumItemsPerBuyingUnitPurchaseHistory(ref string value, ImportRuleArgs e)
		{
			double userDefinedValue = 0;

			// If the number of items per buying unit readred into the importer is invalid, skip this check
			if (string.IsNullOrEmpty(value) || !double.TryParse(value, out userDefinedValue))
				return true;

			// If the item is not there, skip this check
			IItem existingItem = GetItem(null);

			// An item with no existing record, or one not purchased, has no purchase history to
			// check.
			if (existingItem == null || !existingItem.IsPurchased)
				return true;

			// Get the item's current number of items per buying unit
			if (existingItem.PurchasedItem.NumberItemsPerBuyingUnit != null)
				if (existingItem.PurchasedItem.NumberItemsPerBuyingUnit.Value == userDefinedValue)
					return true;

			// Check the item's purchase history for transactions and reject the change if so
			ISAPICompanyFile sapicf = e.CompanyFile as ISAPICompanyFile;
			// Reached only when no unit count is stored or the stored one differs. For example, 12
			// stored and "12.0" supplied returns earlier.
			using (IUnitOfWork iuw = sapicf.GetSummaryDataSession(true))
			{
				var repo = (IItemRepository)sapicf.RepositoryFactory.GetRepository<ISAPIItem>();
				// A change is refused only when the item exists in the repository and has purchase
				// transactions. The supplied value is then blanked.
				if (repo.ItemExists(iuw, existingItem.Id))
					// We should not use the saved pro app setting here since
					// stock levels are recalculated at the end of it all anyways
					if (repo.HasPurchaseTransactionsByItem(iuw, existingItem.Id))
					{
						value = string.Empty;
						e.Result.Code = ValidationCodes.ItemNumberItemBuyingUnitChangeInvalid;
						return false;
					}
			}

			return true;
		}

		/// <summary>
		/// Gets an account based on the account number
		/// </summary>
		/// <param name="accountNumber">The key to find the account</param>
		/// <param name="companyFile">The company file</param>
		/// <returns></returns>
		private IAccount GetAccountByNumber(string accountNumber, ICompanyFile companyFile)
		{
			bool isAlphaAccountNumber = UseAlphaAccountidentifier(CompanyFile);
			string filteredValue = accountNumber;
			if (!isAlphaAccountNumber)
			{
				filteredValue = AccountUtility.GetFormattedAccountNumber(accountNumber);
			}

			if (string.IsNullOrEmpty(filteredValue))
			{
				return null;
			}

			// Any lookup failure returns null, which ValidateCalcSalesTaxOn reads as no valid
			// account. Unlike ValidateAccountNumber, header accounts are returned here.
			try
			{
				var accountByIdentifier = Cache.GetItemList<IAccount>().GetAccountByIdentifier(filteredValue);
				if (accountByIdentifier != null)
				{
					return accountByIdentifier;
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Import rule which performs validation for CalcSalesTaxOn column
		/// </summary>
		/// <param name="value">Value to be replaced dependant on the validation rules</param>
		/// <param name="e">Import Rule Args</param>
		/// <returns>
		/// True if CalcSalesTaxOn value passed validation
		/// False if CalcSalesTaxOn value failed validation
		/// </returns>
		private bool ValidateCalcSalesTaxOn(ref string value, ImportRuleArgs e)
		{
			// Essentials skips every check here and leaves the value as supplied.
			if (e.CompanyFile.ProductProfile.ProductCode == ProductCode.Essentials)
			{
				return true;
			}

            // Flag columns are tested only for presence, so any non-empty text counts as set.
            var inventoried = !string.IsNullOrEmpty(GetRecordValue(PROPERTY_ISINVENTORIED));
		    var validAsset = inventoried && GetAccountByNumber(GetRecordValue(PROPERTY_ASSETACCOUNTID), e.CompanyFile) != null;

		    var costOfSalesAccount = GetAccountByNumber(GetRecordValue(PROPERTY_COSTOFSALESACCOUNTID), e.CompanyFile);
		    var validExpense = costOfSalesAccount != null && costOfSalesAccount.IsProfitAndLossAccount;

		    // Example: IsSold set, IsInventoried set with a valid asset account, and a cost of
		    // sales account that is not profit and loss. That gives validForSales false, so a
		    // supplied value is cleared as ignored.
		    var validForSales = !string.IsNullOrEmpty(GetRecordValue(PROPERTY_ISSOLD)) && (!validAsset || validExpense);

			if (!string.IsNullOrEmpty(value))
			{
				if (!validForSales)
				{
					value = string.Empty;
					e.Result.Code = ValidationCodes.ItemCalcSalesTaxOnIsIgnored;
					return false;
				}

				int intValue = 0;
				if (!int.TryParse(value, out intValue))
				{
					value = "0";
					e.Result.Code = ValidationCodes.ItemCalcSalesTaxOnInvalidValue;
					return false;
				}

				// Only 0 and 3 through 9 are accepted. A value of 1 or 2 becomes "0" with
				// ItemInvalidCalcSalesTaxOn.
				if (!VALID_CALCSALETAXON.Contains(intValue))
				{
					value = "0";
					e.Result.Code = ValidationCodes.ItemInvalidCalcSalesTaxOn;
					return false;
				}
			}
			else
			{
				// A blank value on a sale-eligible row becomes "0" with a warning.
				if (validForSales)
				{
					value = "0";
					e.Result.Code = ValidationCodes.ItemCalcSalesTaxOnIsBlank;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Validates the number items per selling unit by checking if an inventoried purchased item exists
		/// </summary>
		/// <param name="businessObject">The item to validate</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateNumItemsPerSellingUnitItemType(object businessObject, Huxley.ValidationFramework.BusinessRuleArgs e)
		{
			var item = (IItem)businessObject;
			var soldItem = item.SoldItem;

			// NumberItemsPerSellingUnit is kept only for items that are both sold and inventoried.
			// Otherwise it is nulled and reported as ignored.
			if ((soldItem != null) 
					&& (soldItem.NumberItemsPerSellingUnit != null) 
					&& ((item.IsSold == false) || (item.IsInventoried == false)))
			{
				soldItem.NumberItemsPerSellingUnit = null;
				e.Result.Code = ValidationCodes.ItemNumberItemsPerSellingUnitIgnored;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Validates the sale history of an item against the num items per selling unit
		/// in the data provided
		/// </summary>
		/// <param name="value">The default value to be used if the input data is invalid</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateNumItemsPerSellingUnitSellHistory(ref string value, ImportRuleArgs e)
		{
			double userDefinedValue = 0;

			// If the number of items per selling unit readred into the importer is invalid, skip this check
			if (string.IsNullOrEmpty(value) || !double.TryParse(value, out userDefinedValue))
				return true;

			// If the item is not there, skip this check
			IItem existingItem = GetItem(null);

			// Unlike the buying check, the existing item must also be inventoried before sale
			// history is consulted.
			if (existingItem == null || !existingItem.IsSold || !existingItem.IsInventoried)
				return true;

			// Get the item's current number of items per selling unit
			if (existingItem.SoldItem.NumberItemsPerSellingUnit != null)
				if (existingItem.SoldItem.NumberItemsPerSellingUnit.Value == userDefinedValue)
					return true;

			// Check the item's sale history for transactions and reject the change if so
			ISAPICompanyFile sapicf = e.CompanyFile as ISAPICompanyFile;
			using (IUnitOfWork iuw = sapicf.GetSummaryDataSession(true))
			{
				var repo = (IItemRepository)sapicf.RepositoryFactory.GetRepository<ISAPIItem>();
				// A change is refused only when the item exists in the repository and has sale
				// transactions. The supplied value is then blanked.
				if (repo.ItemExists(iuw, existingItem.Id))
					// We should not use the saved pro app setting here since
					// stock levels are recalculated at the end of it all anyways
					if (repo.HasSaleTransactionsByItem(iuw, existingItem.Id))
					{
						value = string.Empty;
						e.Result.Code = ValidationCodes.ItemNumberItemSellingUnitChangeInvalid;
						return false;
					}
			}

			return true;
		}

		/// <summary>
		/// Validates the first quantity break
		/// </summary>
		/// <param name="value">The value to validate</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateQuantityBreak1(ref string value, ImportRuleArgs e)
		{
			double intValue = 0;
			if (!string.IsNullOrEmpty(value))
			{
				// Break 1 must be empty or exactly zero. "0" or "0.00" passes, while "5" is
				// replaced with "0" and warned.
				if (!(double.TryParse(value, out intValue) && intValue == 0))
				{
					value = "0";
					e.Result.Code = ValidationCodes.ItemQuantityBreakInvalid0;
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Safely converts a string value in the specified quantity break property to a nullable double.
		/// </summary>
		/// <param name="level">The number of the quantity break to parse the value for.</param>
		/// <returns></returns>
		private double? GetRecordValueForQuantityBreak(int level)
		{
			var quantityBreak = GetRecordValue(ItemFormatter.GetQuantityBreakProperty(level), string.Empty);
			double returnValue = 0;
			// Empty or unparseable text gives null, which the caller treats as an invalid previous
			// break. Default number styles apply here, unlike the NumberStyles.Any parse of the
			// current break, so a value such as "$5" passes there but gives null here.
			if (!double.TryParse(quantityBreak, out returnValue))
			{
				return null;
			}
			return returnValue;
		}

		/// <summary>
		/// Import rule which validates all quantity breaks from the 2nd to the last quantity break.
		/// </summary>
		/// <param name="value">The value to validate</param>
		/// <param name="e">Arguments</param>
		/// <returns></returns>
		private bool ValidateQuantityBreak2to5(ref string value, ImportRuleArgs e)
		{
			int quantityBreakNumber;
			// Validate the 2nd and higher quantity breaks
			if (ItemFormatter.ParseQuantityBreakProperty(e.Rule.PropertyName, out quantityBreakNumber) &&
				quantityBreakNumber > 1 &&
				quantityBreakNumber <= MAX_QUANTITY_BREAK)
			{
				double currentQuantityBreakValue = 0;
				if (string.IsNullOrEmpty(value))
				{
					// An empty break is acceptable by itself. Only its price level columns are
					// cleared, and the warning is raised only when at least one of them held a
					// value.
					if (ClearPriceLevelRecordValueForQuantityBreak(quantityBreakNumber))
					{
						e.Result.Code = ValidationCodes.ItemInvalidPriceLevelBreakToBeCleared;
						return false;
					}
					return true;
				}

				// This parse uses NumberStyles.Any in the current culture, so currency symbols and
				// thousands separators are accepted. The flag set here holds whether this break's
				// own value parsed.
				bool previousBreakIsValidNumber = double.TryParse(value, NumberStyles.Any, null, out currentQuantityBreakValue);

				// Zero counts as no break. The value is blanked and its price columns cleared,
				// with no warning even if prices were present.
				if (previousBreakIsValidNumber &&
					currentQuantityBreakValue == 0)
				{
					// Do nothing; current value is acceptable to be empty. It's also possible that all
					// the remaining breaks are empty, so no need to validate them anymore
					// Converts the string to default string empty instead of 0 so that the default can be used
					// for subsequent processing.
					value = StringConstants.Empty;
					ClearPriceLevelRecordValueForQuantityBreak(quantityBreakNumber);
					return true;
				}

				if (!previousBreakIsValidNumber)
				{
					// The format code becomes the result code. Clearing price columns adds a
					// separate reject entry alongside it.
					e.Result.Code = ValidationCodes.ItemQuantityBreakDouble;
					if (ClearPriceLevelRecordValueForQuantityBreak(quantityBreakNumber))
						e.Results.Add(new ValidationResult(ValidationCodes.ItemInvalidPriceLevelBreakToBeCleared, Severity.Reject));
					return false;
				}

				// Everything down beyond this line should have a valid double value in the previous break
				var previousQuantityBreakValue = GetRecordValueForQuantityBreak(quantityBreakNumber - 1);
				// A break survives only if it is strictly larger than a previous break that
				// parses. So 10 after 10, 5 after 10, or any value after an empty or unparseable
				// break clears this break and every later one.
				if (previousQuantityBreakValue != null && currentQuantityBreakValue > previousQuantityBreakValue)
					return true;

				// Value is not valid, empty values after the 1st break and flag it as an error
				value = string.Empty;
				// Clearing runs from the failing break to the last. A bad break 3 empties breaks
				// 3, 4 and 5, so the rules for breaks 4 and 5 then see empty values.
				for (var i = quantityBreakNumber; i <= MAX_QUANTITY_BREAK; i++)
                {
					SetRecordValue(ItemFormatter.GetQuantityBreakProperty(i), string.Empty);
                }

			    switch (quantityBreakNumber)
			    {
			        case 2:
			            e.Results.Add(new ValidationResult(ValidationCodes.ItemQuantityBreak2Invalid, Severity.Reject));
			            break;

			        case 3:
                        e.Results.Add(new ValidationResult(ValidationCodes.ItemQuantityBreak3Invalid, Severity.Reject));
			            break;

			        case 4:
                        e.Results.Add(new ValidationResult(ValidationCodes.ItemQuantityBreak4Invalid, Severity.Reject));
			            break;

			        case 5:
                        e.Results.Add(new ValidationResult(ValidationCodes.ItemQuantityBreak5Invalid, Severity.Reject));
			            break;
			    }

				// Clear all price levels that have a value; prices without quantity breaks are useless
				if (ClearPriceLevelRecordValueForQuantityBreak(quantityBreakNumber))
					e.Results.Add(new ValidationResult(ValidationCodes.ItemInvalidPriceLevelBreakToBeCleared, Severity.Reject));

				// When a quantity-break reject result has been added, the first entry of e.Results
				// is dropped. A row whose break 3 fails then reports ItemQuantityBreak3Invalid,
				// plus any price-clear code, without that earlier entry.
				if (e.Results.Count > 1)
					e.Results.RemoveAt(0);
				return false;
			}
			return true;
		}

		/// <summary>Clears the price level record value for quantity break.</summary>
		/// <returns></returns>
		/// <param name="quantityLevel">The quantity break index.</param>
		private bool ClearPriceLevelRecordValueForQuantityBreak(int quantityLevel)
		{
			bool anyFieldCleared = false;
			// Six price levels exist per quantity break. Only the six columns of the one given
			// break are touched.
			for (int priceLevel = 1; priceLevel <= 6; priceLevel++)
			{
				string priceLevelBreakProperty = ItemFormatter.GetPriceLevelBreakProperty(priceLevel, quantityLevel);
				// The "0" fallback is non-empty. A column that yields it is blanked and counted as
				// cleared.
				if (!string.IsNullOrEmpty(GetRecordValue(priceLevelBreakProperty, "0")))
				{
					SetRecordValue(priceLevelBreakProperty, string.Empty);
					anyFieldCleared = true;
				}
			}

			return anyFieldCleared;
		}

		/// <summary>
		/// Validates a custom list value is valid
		/// </summary>
		/// <param name="value">Value from importer</param>
		/// <param name="e">Arguments (contains index of custom list to validate against)</param>
		/// <returns>True if value is valid for the custom list; false and code to state so if not valid</returns>
		private bool IsValidCustomListValue(ref string value, ImportRuleArgs e)
		{
			if (!string.IsNullOrEmpty(value))
			{
			    // default values, these are used unless overridden by a specific validation property
				var customListType = CustomListType.Item;
				// Without parameters the Item list at index 0 is used.
				var customListIndex = 0;
				if (e.Rule != null && e.Rule.Parameters != null)
				{
					// Parameter names are compared case-insensitively, and two "type" parameters
					// make SingleOrDefault throw. The enum name itself must match exactly.
					var typeRule = e.Rule.Parameters.SingleOrDefault(p => (p.Name ?? string.Empty).ToLower() == "type");
					if (typeRule.Value != null && Enum.IsDefined(typeof(CustomListType), typeRule.Value))
					{
						customListType = (CustomListType)Enum.Parse(typeof(CustomListType), typeRule.Value);
					}
					var indexRule = e.Rule.Parameters.SingleOrDefault(p => (p.Name ?? string.Empty).ToLower() == "index");
					if (!string.IsNullOrEmpty(indexRule.Value))
					{
						// An unparseable index leaves 0, because TryParse resets the out value on
						// failure.
						int.TryParse(indexRule.Value, out customListIndex);
					}
				}
				var service = e.CompanyFile.Application.CreateService<ICustomListService>(e.CompanyFile);
				var currentList = service.GetCustomListByTypeIndex(customListType, customListIndex);

				if (currentList != null)
				{
					var compareValue = value;
					var listValueService = e.CompanyFile.Application.CreateService<ICustomListValueService>(e.CompanyFile);
					// Values must match exactly and case-sensitively. Two identical values in the
					// list make SingleOrDefault throw.
					if (listValueService.GetValuesByList(currentList.Id).SingleOrDefault(v => v.Value == compareValue) != null)
						return true;
				}
				// The value is cleared both when no list exists for the type and index and when
				// the list lacks the value.
				value = string.Empty;
				e.Result.Code = ValidationCodes.ItemInvalidCustomListValue;
				return false;
			}

			return true;
		}

		#endregion
    }
}
