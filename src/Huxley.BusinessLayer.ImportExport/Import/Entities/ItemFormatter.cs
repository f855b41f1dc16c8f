namespace VALNEVIK.Huxley.Services.ImportExport.Import.Entities
{
	using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
	using VALNEVIK.Huxley.API.Configuration;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
	using VALNEVIK.Huxley.API.Services.Entities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using IDataCache = VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.IDataCache;

	internal class ItemFormatter : VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.LineImportFormatter<VALNEVIK.Huxley.API.Entities.IItem>
	{
		private static Regex REGEX_CUSTOMFIELDVALUE = new Regex(@"^CustomFieldValue(?<x>[1-3])$");
        private static Regex REGEX_CUSTOMLISTVALUE = new Regex(@"^CustomListValue(?<x>[1-3])$");
		private static Regex REGEX_PRICELEVELBREAK = new Regex(@"^PriceLevel(?<x>[A-F])Break(?<y>[1-5])$");
		private static Regex REGEX_QUANTITYBREAK = new Regex(@"^QuantityBreak(?<x>[1-5])$");

		#region Properties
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
        private const string PROPERTY_ISINVENTORIED = "IsInventoried";
        private const string PROPERTY_DEFAULTSELLLOCATIONID = "DefaultSellLocationId";
        private const string PROPERTY_DEFAULTRECEIVELOCATIONID = "DefaultReceiveLocationId";
        private const string PROPERTY_ASSETACCOUNTID = "AssetAccountId";
        private const string PROPERTY_COSTOFSALESACCOUNTID = "CostOfSalesAccountId";
        private const string PROPERTY_INCOMEACCOUNTID = "IncomeAccountId";
        private const string PROPERTY_CUSTOM_LIST = "CustomListValue";
        #endregion

        public ItemFormatter(IDataCache dataCache) : base(dataCache)
        {
        }

        private static readonly int PRICELEVEL_PER_QTYBREAK = 6;

		public override IItem SetEntity(IItem entity, IEnumerable<VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile)
		{
			// Only the first record is read, and it is used without a null check, so data must
			// hold at least one record.
			var record = data.FirstOrDefault();
			var purchasedItemFormatter = new VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.LineImportFormatter<VALNEVIK.Huxley.API.Entities.IPurchasedItem>(this.Cache);
			var sellingItemFormatter = new VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.LineImportFormatter<VALNEVIK.Huxley.API.Entities.ISoldItem>(this.Cache);
			var inventoriedItemFormatter = new VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.LineImportFormatter<VALNEVIK.Huxley.API.Entities.IInventoriedItem>(this.Cache);

			// Mappings apply in the order given, and the purchased, sold and inventoried cases
			// check the entity's flags as they stand at that moment. An IsPurchased, IsSold or
			// IsInventoried mapping must come before the properties it gates, or those properties
			// are skipped.
			foreach (var mapping in mappings)
			{
				#region Parse EntityType and Validation Type
				string value = record.Fields[mapping.ColumnNumber];
				switch (mapping.Property)
				{
					case PROPERTY_ISPURCHASED:
						// Any non-empty value turns the flag on, including "N" or "0". This
						// differs from IsInactive, where "N" means false.
						var bPurchaseInfo = !String.IsNullOrEmpty(value);
						if (entity.IsPurchased != bPurchaseInfo)
							entity = CreateService(companyFile).MakePurchased(entity, bPurchaseInfo);
						break;
					case PROPERTY_ISSOLD:
						var bSoldInfo = !String.IsNullOrEmpty(value);
						if (entity.IsSold != bSoldInfo)
							entity = CreateService(companyFile).MakeSold(entity, bSoldInfo);
						break;
					case PROPERTY_ISINVENTORIED:
						var bInventory = !String.IsNullOrEmpty(value);
						if (entity.IsInventoried != bInventory)
							entity = CreateService(companyFile).MakeInventoried(entity, bInventory);

						// If an item is not an inventory item, make sure the value of Numbers of items per buying/selling unit is not entered
						if (!entity.IsInventoried)
						{
							if (entity.IsSold && entity.SoldItem.NumberItemsPerSellingUnit.HasValue)
								entity.SoldItem.NumberItemsPerSellingUnit = null;

							if (entity.IsPurchased && entity.PurchasedItem.NumberItemsPerBuyingUnit.HasValue)
								entity.PurchasedItem.NumberItemsPerBuyingUnit = null;
						}
						break;
					case PROPERTY_NUMBERITEMSPERBUYINGUNIT:
						double iNumberOfItemsInBuyingUnits;
						// The parse only validates the value. The raw string is passed on, with
						// NumberStyles.Any and the current culture deciding what counts as a
						// number.
						if (entity.IsPurchased && double.TryParse(value, System.Globalization.NumberStyles.Any, null, out iNumberOfItemsInBuyingUnits))
							purchasedItemFormatter.SetProperty(entity.PurchasedItem, mapping.Property, value);
						break;
					case PROPERTY_BUYINGUNITOFMEASURE:
					case PROPERTY_BUYTAXCODEID:
                    case PROPERTY_STANDARDCOST:
                    case PROPERTY_DEFAULTREORDERQUANTITY:
                    case PROPERTY_SUPPLIERID:
                    case PROPERTY_SUPPLIERITEMNUMBER:
						if (entity.IsPurchased)
							purchasedItemFormatter.SetProperty(entity.PurchasedItem, mapping.Property, value);
						break;
					case PROPERTY_COSTOFSALESACCOUNTID:
						{
							// The cost of sales column sets BuyAcctId whether or not the item is
							// purchased. An empty or non-integer value clears it to null.
							int accountId = 0;
							if (int.TryParse(value, out accountId))
								entity.BuyAcctId = accountId;
							else
								entity.BuyAcctId = null;
						}
						break;
					case PROPERTY_NUMBERITEMSPERSELLINGUNIT:
						double iNumberOfItemsInSellingUnits;
						if (entity.IsSold && double.TryParse(value, System.Globalization.NumberStyles.Any, null, out iNumberOfItemsInSellingUnits))
							sellingItemFormatter.SetProperty(entity.SoldItem, mapping.Property, value);
						break;
					case PROPERTY_ISINCLUSIVE:
					case PROPERTY_SELLTAXCODEID:
					case PROPERTY_SELLINGUNITOFMEASURE:
					case PROPERTY_BASESELLINGPRICE:
						if (entity.IsSold)
							sellingItemFormatter.SetProperty(entity.SoldItem, mapping.Property, value);
						break;
					case PROPERTY_CALCSALESTAXON:
						if (entity.IsSold)
							SetCalcSalexTaxOn(entity, value);
						break;
					case PROPERTY_DEFAULTRECEIVELOCATIONID:
					case PROPERTY_DEFAULTSELLLOCATIONID:
						if (entity.IsInventoried)
							inventoriedItemFormatter.SetProperty(entity.InventoriedItem, mapping.Property, value);
						break;
					case PROPERTY_ISINACTIVE:
						// An empty value, "n" or "N" leaves the item active. Any other text marks
						// it inactive.
						entity.IsInactive = !String.IsNullOrEmpty(value) && value.ToUpper() != "N";
						break;
					case PROPERTY_RESTOCKINGALERTLEVEL:
						double iRestockingAlertLevel;
						// One value feeds both the purchased restocking level and the inventoried
						// reorder alert. A value that does not parse leaves both unchanged.
						if (double.TryParse(value, System.Globalization.NumberStyles.Any, null, out iRestockingAlertLevel))
						{
							if (entity.IsPurchased)
								entity.PurchasedItem.RestockingAlertLevel = iRestockingAlertLevel;

							if (entity.IsInventoried)
								entity.InventoriedItem.MinimumLevelForReinventoryAlert = iRestockingAlertLevel;
						}
						break;
					case PROPERTY_ASSETACCOUNTID:
						{
							int accountId = 0;
							if (int.TryParse(value, out accountId))
								entity.InventoriedAcctId = accountId;
							else
								entity.InventoriedAcctId = null;
						}
						break;
					case PROPERTY_INCOMEACCOUNTID:
						{
							int accountId = 0;
							if (int.TryParse(value, out accountId))
							{
								// Especially for AccountRight, if a non-selling, non-inventory item is set with an Account ID,
								// after the import process, the item becomes a sold item
								// Add this fix for now to make the item to be a selling item.
								if (companyFile.ProductProfile.ProductCode == ProductCode.OBAccountRight)
									entity = CreateService(companyFile).MakeSold(entity, true);

								// When the value is empty or not an integer, the sell account is
								// cleared and the sold state is left as it is.
								entity.SellAcctId = accountId;
							}
							else
								entity.SellAcctId = null;
						}
						break;
					default:
						// The patterns are tested in this order. A property that matches none of
						// them is set by name on the item itself.
						if (REGEX_CUSTOMFIELDVALUE.IsMatch(mapping.Property))
							SetCustomFieldValue(entity, mapping.Property, value, companyFile);
                        else if (REGEX_CUSTOMLISTVALUE.IsMatch(mapping.Property))
                            SetCustomListValue(entity, mapping.Property, value, companyFile);
						else if (ItemFormatter.IsQuantityBreakProperty(mapping.Property)) //Quantity Break
							SetQuantityBreakValue(entity, mapping.Property, value, companyFile);
						else if (REGEX_PRICELEVELBREAK.IsMatch(mapping.Property))
							SetPriceLevelBreakValue(entity, mapping.Property, value);
						else
							SetProperty(entity, mapping.Property, value);
						break;
				}
				#endregion

			}
			return entity;
		}

		private IItemService CreateService(ICompanyFile companyFile)
		{
			return companyFile.Application.CreateService<IItemService>(companyFile);
		}


		/// <summary>
		/// Codes "4" to "9" select price levels 1 to 6, so "5" gives level 2. Anything other than
		/// "3" or "4"–"9" falls back to Wholesale, including "1", "2" and an empty value.
		/// </summary>
		static void SetCalcSalexTaxOn(IItem entity, string value)
		{
			switch (value)
			{
				case "0":
					entity.SoldItem.CalcSalesTaxOn = CalculateSalesTaxOn.Wholesale;
					entity.SoldItem.TaxBasisPriceLevelId = null;
					break;
				case "3":
					entity.SoldItem.TaxBasisPriceLevelId = null;
					entity.SoldItem.CalcSalesTaxOn = CalculateSalesTaxOn.Retail;
					break;
				case "4":
				case "5":
				case "6":
				case "7":
				case "8":
				case "9":
					entity.SoldItem.CalcSalesTaxOn = CalculateSalesTaxOn.PriceLevel;
					entity.SoldItem.TaxBasisPriceLevelId = (int.Parse(value) - 3);
					break;
				default:
					entity.SoldItem.CalcSalesTaxOn = CalculateSalesTaxOn.Wholesale;
					entity.SoldItem.TaxBasisPriceLevelId = null;
					break;
			}
		}

		/// <summary>
		/// Set the price level break visualization for an item
		/// </summary>
		/// <param name="entity">an item</param>
		/// <param name="propertyName">specified property for setting value</param>
		/// <param name="value">value takes effect for the quantity of matrix line</param>
		private void SetPriceLevelBreakValue(IItem entity, string propertyName, string value)
		{
			decimal decValue = new decimal();

			// An empty or unparsable price leaves the matrix untouched.
			if (String.IsNullOrEmpty(value) ||
				!decimal.TryParse(value, System.Globalization.NumberStyles.Any, null, out decValue))
				return;

			int priceLevelId = -1;
			int priceBreakIndex = -1;
			if (!ParsePriceLevelBreakProperty(propertyName, out priceLevelId, out priceBreakIndex))
				return; //No match means an invalid property, then nothing to set

			// Break n is the nth line, ordered by ascending quantity, within that price level. For
			// example, PriceLevelBBreak2 targets the second-lowest quantity line of level 2. If
			// the level has fewer lines, nothing is set, so quantity break mappings need to run
			// first to create the lines.
			var matrixLine = entity.SoldItem == null ? null : entity.SoldItem.PriceMatrix.Where(p => p.PriceLevelId == priceLevelId).OrderBy(p => p.Quantity).Skip(priceBreakIndex - 1).FirstOrDefault();
			if (matrixLine != null)
				matrixLine.PriceForQuantity = decValue;
		}

		/// <summary>
		/// Set the quantity breaks visualization for an item
		/// </summary>
		/// <param name="entity">an item</param>
		/// <param name="propertyName">specified property for setting value</param>
		/// <param name="value">value takes effect for the quantity of matrix line</param>
		private void SetQuantityBreakValue(IItem entity, string propertyName, string value, ICompanyFile companyFile)
		{
			//Set the quantity breaks only for sale item, forget the quantity break properties for non-item
			if (!entity.IsSold)
				return;

			int iBreak = 0;
			if (!ParseQuantityBreakProperty(propertyName, out iBreak))
				return;

			int iIndex = iBreak - 1;
			double dbValue = 0;
			if (String.IsNullOrEmpty(value) || !double.TryParse(value, out dbValue))
				return;

			//Check if matrix lines for additional quantity breaks exist
			var qtyBreaks = entity.SoldItem.PriceMatrix.GroupBy(p => p.Quantity).OrderBy(g => g.Key);
			int iQtyBreaks = qtyBreaks.Count();
			// Three cases follow. If the break exists, all its lines get the new quantity. If it
			// is the very next break, new lines are appended. If there is a gap, for example
			// QuantityBreak4 when only two breaks exist, nothing happens. Negative quantities are
			// ignored in every case.
			if (iQtyBreaks > iIndex) //Matrix row for each extra break already exists,otherwise, create the rows
			{
				if (dbValue >= 0)
				{
					//Update quantity breaks
					var groupMatrixLines = qtyBreaks.ElementAt(iIndex);
					foreach (var matrixLine in groupMatrixLines)
					{
						matrixLine.Quantity = dbValue;
					}
				}
			}
			else if (iQtyBreaks == iIndex) //For each qty break a new row in matrix gets created
			{
				//Create the missed quantity breaks
				if (dbValue >= 0)
				{
					var service = CreateService(companyFile);

					double quantity = dbValue;
					// One line is added per price level A–F. This matches the six letters accepted
					// by REGEX_PRICELEVELBREAK.
					for (int iPriceLevel = 1; iPriceLevel <= PRICELEVEL_PER_QTYBREAK; iPriceLevel++)
					{
						//Add this new matrix line in each price level
						ISoldItemPriceMatrixLine newMatrixLine = service.GetNewSoldItemPriceMatrixLineForSoldItem();
						entity.SoldItem.PriceMatrix.Add(newMatrixLine);
						newMatrixLine.PriceLevelId = iPriceLevel;
						newMatrixLine.Quantity = quantity;
					}
				}
			}
		}

		/// <summary>
		/// Sets a custom field's value on an item's record for the specified record number
		/// </summary>
		private void SetCustomFieldValue(IItem entity, string propertyName, string value, ICompanyFile companyFile)
		{
			// Avoid unnecessary customfield creation
			if (String.IsNullOrEmpty(value))
				return;

			Match m = REGEX_CUSTOMFIELDVALUE.Match(propertyName);
			if (!m.Success)
				return;
			
			// Index is zero-based: CustomFieldValue2 is stored with Index 1. SingleOrDefault
			// throws if two values share an index.
			int recordIndex = int.Parse(m.Groups["x"].Value) - 1;
			var customFieldValue = entity.CustomFieldValues.SingleOrDefault(x => x.Index == recordIndex);
			if (customFieldValue == null)
			{
				customFieldValue = companyFile.Application.CreateService<IItemService>(companyFile).GetNewItemCustomFieldValue();
				customFieldValue.Index = recordIndex;
				entity.CustomFieldValues.Add(customFieldValue);
			}
			customFieldValue.Value = value;
		}

        /// <summary>
        /// Specifies the list from which a custom list value entry belongs
        /// </summary>
        private int GetListTypeIndex(string propertyName)
        {
            switch (propertyName)
            {
                case "CustomListValue1":
                    return 1;
                case "CustomListValue2":
                    return 2;
                case "CustomListValue3":
                    return 3;
                default:
                    // Not reached from SetEntity, because REGEX_CUSTOMLISTVALUE only admits
                    // suffixes 1–3.
                    return 0;
            }
        }

		/// <summary>
		/// Sets a custom list value on an item for the specified property.  Only valid custom list values will be imported; if a corresponding
		/// custom list entry doesn't exist, the specified value will be ignored.
		/// </summary>
		private void SetCustomListValue(IItem entity, string propertyName, string value, ICompanyFile companyFile)
		{
			var service = companyFile.Application.CreateService<ICustomListValueService>(companyFile);
            var customListValuesForMappedList = service.GetValuesByList(GetListTypeIndex(propertyName)).ToList();
			// The match is an exact, case-sensitive string comparison. SingleOrDefault throws if
			// the list holds the same value twice.
			var listValue = customListValuesForMappedList.SingleOrDefault(v => v.Value == value);
			if (listValue == null)
				return;

            var isReplaced = false;
            // The loop iterates over a copy, so writing through the indexer does not disturb the
            // enumeration. Every entry from the same list is replaced, and the new id is appended
            // only when none was found.
            entity.CustomListValues.ToList().ForEach(customListValueId =>
            {
                if (customListValuesForMappedList.Select(customListValue => customListValue.Id).Contains(customListValueId))
                {
                    entity.CustomListValues[entity.CustomListValues.IndexOf(customListValueId)] = listValue.Id;
                    isReplaced = true;
                }
            });

            if(!isReplaced)
			    entity.CustomListValues.Add(listValue.Id); 
		}

		#region static readonly methods
		/// <summary>
		/// Generates the quantity break property name for the specified break
		/// </summary>
		/// <param name="iBreak">one-based index</param>
		public static string GetQuantityBreakProperty(int iBreak)
		{
			return "QuantityBreak" + iBreak.ToString();
		}

		/// <summary>
		/// Generates the price level break property name for the specified price level element/break
		/// </summary>
		/// <param name="iLevel">one-based index</param>
		/// <param name="iBreak">one-based index</param>
		public static string GetPriceLevelBreakProperty(int iLevel, int iBreak)
		{
			// Level 1 gives 'A' and level 6 gives 'F'. For example, (3, 4) gives
			// "PriceLevelCBreak4".
			char chLevel = (char)('A' + (iLevel - 1));
			return String.Format("PriceLevel{0}Break{1}", chLevel, iBreak);
		}

		/// <summary>
		/// Checks if the property refers to a quantity break
		/// </summary>
		public static bool IsQuantityBreakProperty(string propertyName)
		{
			return REGEX_QUANTITYBREAK.IsMatch(propertyName);
		}

		/// <summary>
		/// Parse the specified quantity break property name, such as QuantityBreak2 => 2
		/// </summary>
		/// <param name="iBreak">pure number presenting the value for each break property</param>
		/// <returns>true - if the property be parsed successfully, otherwise false</returns>
		public static bool ParseQuantityBreakProperty(string propertyName, out int iBreak)
		{
			iBreak = -1;
			Match m = REGEX_QUANTITYBREAK.Match(propertyName);
			if (m.Success)
			{
				iBreak = int.Parse(m.Groups["x"].Value);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Parse the price level break property name, like PriceLevelABreak5
		/// </summary>
		/// <param name="iLevel">pure number showing every price level element </param>
		/// <param name="iBreak">pure number showing the quantity break index</param>
		public static bool ParsePriceLevelBreakProperty(string propertyName, out int iLevel, out int iBreak)
		{
			iLevel = -1;
			iBreak = -1;
			Match m = REGEX_PRICELEVELBREAK.Match(propertyName);
			if (m.Success)
			{
				// The letter is mapped back to a one-based level: 'C' becomes 3.
				iLevel = m.Groups["x"].Value[0] - 'A' + 1;
				iBreak = int.Parse(m.Groups["y"].Value);
				return true;
			}
			return false;
		}
		#endregion
	}
}
