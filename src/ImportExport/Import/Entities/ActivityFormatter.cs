/*
 * Copies one imported row onto an activity entity, turning flag columns and codes into typed
 * settings. SetEntity first moves each mapped column of the first record into a local string by
 * property name. It then applies those strings to the entity, resolving the income account through
 * the company file and the tax code through the data cache. The "*#*" marker, written into columns
 * by ActivityImportService's validation rules, tells SetEntity to leave the matching property as
 * it is.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.Context;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class ActivityFormatter : LineImportFormatter<IActivity>
    {
        /// <summary>
        /// Marker a validation rule writes into a column to mean "leave this property unchanged";
        /// SetEntity checks for it on the use-description, unit type and income account columns.
        /// </summary>
        private const string IGNORE_FIELD = "*#*";

        #region property indexes

        private const string PROPERTY_ACTIVITY_ID = "Identifier";
        private const string PROPERTY_ACTIVITY_NAME = "Name";
        private const string PROPERTY_DESCRIPTION = "Description";
        private const string PROPERTY_USE_DESC_ONSALE = "UseDescriptionOnSales";
        private const string PROPERTY_NON_HOURLY = "UnitType";
        private const string PROPERTY_NON_CHARGEABLE = "Chargeable";
        private const string PROPERTY_USE_RATE = "RateToUse";
        private const string PROPERTY_ACTIVITY_RATE = "Rate";
        private const string PROPERTY_INCOME_ACCOUNT = "IncomeAccountId";
        private const string PROPERTY_TAXCODE = "SoldTaxCodeId";
        private const string PROPERTY_UNIT_MEASURE = "UnitDescription";
        private const string PROPERTY_INACTIVE_ACTIVITY = "IsVisible";

        #endregion property indexes

        /// <summary>
        /// Company file used both to read the account-identifier setting and to look up income
        /// accounts.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        internal ActivityFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(dataCache)
        {
            _companyFile = companyFile;
        }

        /// <summary>
        /// Returns the same entity instance it was given, after setting its properties from the
        /// mapped columns.
        /// </summary>
        public override IActivity SetEntity(
            IActivity entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode,
            VALNEVIK.Huxley.API.Core.ICompanyFile companyFile)
        {
            // Only the first record is used; each mapping indexes its Fields by column number.
            var record = data.FirstOrDefault();

            // directly pass on from import-lines
            var activityId = string.Empty;
            var activityName = string.Empty;
            var activityDescription = string.Empty;
            var activityUseDescription = string.Empty;

            // need to do extra ratifications
            var nonHrlyBilledActivity = string.Empty;
            var nonChrgblActivity = string.Empty;
            var activityUseRate = string.Empty;
            var activityRate = string.Empty;
            var activityIncomeAccount = string.Empty;
            var activityTaxCode = string.Empty;

            var activityUnitMeasure = string.Empty;
            var inactiveActivity = string.Empty;

            // Each mapping routes one column into the matching local. A mapping whose property
            // matches none of the constants is skipped, and a repeated property keeps the last
            // column's value.
            foreach (PropertyMapping mapping in mappings)
            {
                string data1 = record.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {

                    case PROPERTY_ACTIVITY_ID:
                        activityId = data1;
                        break;

                    case PROPERTY_ACTIVITY_NAME:
                        activityName = data1;
                        break;

                    case PROPERTY_DESCRIPTION:
                        activityDescription = data1;
                        break;

                    case PROPERTY_USE_DESC_ONSALE:
                        activityUseDescription = data1;
                        break;

                    case PROPERTY_NON_HOURLY:
                        nonHrlyBilledActivity = data1;
                        break;

                    case PROPERTY_NON_CHARGEABLE:
                        nonChrgblActivity = data1;
                        break;

                    case PROPERTY_USE_RATE:
                        activityUseRate = data1;
                        break;

                    case PROPERTY_ACTIVITY_RATE:
                        activityRate = data1;
                        break;

                    case PROPERTY_INCOME_ACCOUNT:
                        if (!AccountLookupHelper.UsingAlphaAccountIdentifierFlag(_companyFile))
                        {
                            // Numeric account identifiers are looked up without separators, so
                            // every hyphen is removed, e.g. "1-2000" becomes "12000". The "*#*"
                            // marker holds no hyphen and survives this step.
                            data1 = data1.Replace("-", string.Empty);
                        }
                        activityIncomeAccount = data1;
                        break;

                    case PROPERTY_TAXCODE:
                        activityTaxCode = data1;
                        break;

                    case PROPERTY_UNIT_MEASURE:
                        activityUnitMeasure = data1;
                        break;

                    case PROPERTY_INACTIVE_ACTIVITY:
                        inactiveActivity = data1;
                        break;
                }
            }

            // Identifier, name and description are copied straight through, so an unmapped column
            // writes an empty string.
            entity.Identifier = activityId;

            entity.Name = activityName;

            entity.Description = activityDescription;

            // Use-description and chargeable are set only for new activities; on update these
            // columns are read but have no effect.
            if (entity.Id.IsNew())
            {
                // A value of "*#*" leaves the setting untouched; otherwise any text turns it on
                // and an empty column turns it off.
                if (activityUseDescription != IGNORE_FIELD)
                {
                    if (!string.IsNullOrEmpty(activityUseDescription))
                    {
                        entity.UseDescriptionOnSales = true;
                    }
                    else
                    {
                        entity.UseDescriptionOnSales = false;
                    }
                }

                // Any non-empty value, normalized to "X" by validation, makes the activity
                // non-chargeable; an empty or unmapped column leaves it chargeable.
                if (string.IsNullOrEmpty(nonChrgblActivity))
                {
                    entity.Chargeable = true;
                }
                else
                {
                    entity.Chargeable = false;
                }
            }

            // Empty means hourly and any other text means non-hourly. Validation writes "*#*" when
            // an existing activity's unit type would change, so that activity keeps its current
            // type.
            if (nonHrlyBilledActivity != IGNORE_FIELD)
            {
                if (string.IsNullOrEmpty(nonHrlyBilledActivity))
                {
                    entity.ActivityUnitType = ActivityUnit.Hourly;
                }
                else
                {
                    entity.ActivityUnitType = ActivityUnit.NonHourly;
                }
            }

            if (!string.IsNullOrEmpty(activityUseRate))
            {
                // The letter is matched in any case, so "e" picks Employee; any text other than E,
                // C or A leaves the rate source as it was.
                activityUseRate = activityUseRate.ToUpper();
                switch (activityUseRate)
                {
                    case "E":
                        entity.ActivityRateType = ActivityRateSource.Employee;
                        break;

                    case "C":
                        entity.ActivityRateType = ActivityRateSource.Card;
                        break;

                    case "A":
                        entity.ActivityRateType = ActivityRateSource.Activity;
                        break;
                }
            }

            if (!string.IsNullOrEmpty(activityRate))
            {
                // The rate is assigned only when the text parses as a number in the current
                // culture; otherwise the existing rate stays.
                if (isDecimal(activityRate))
                {
                    entity.Rate = Convert.ToDecimal(activityRate);
                }
            }

            if (activityIncomeAccount != IGNORE_FIELD && !string.IsNullOrEmpty(activityIncomeAccount))
            {
                IAccount account = GetAccountByIdentifier(activityIncomeAccount);
                // An identifier that matches no account keeps the activity's current income
                // account.
                entity.IncomeAccountId = account == null ? entity.IncomeAccountId : account.Id;
            }

            if (!string.IsNullOrEmpty(activityTaxCode))
            {
                // The code is resolved against the cached tax code map. A code that matches
                // nothing sets SoldTaxCodeId to null, while an empty column leaves it unchanged.
                var taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
                ITaxCode taxCode = taxCodeHelper.GetTaxCodeByCode(activityTaxCode);
                if (taxCode != null)
                {
                    entity.SoldTaxCodeId = taxCode.Id;
                }
                else
                {
                    entity.SoldTaxCodeId = null;
                }
            }

            // Assigned unconditionally, so an unmapped unit column stores an empty description.
            entity.UnitDescription = activityUnitMeasure;

            inactiveActivity = inactiveActivity.ToUpper();

            // Empty, or "N" in any case, keeps the activity visible; any other text, such as "Y",
            // hides it.
            if (string.IsNullOrEmpty(inactiveActivity) || inactiveActivity.Equals("N"))
            {
                entity.IsVisible = true;
            }
            else
            {
                entity.IsVisible = false;
            }

            return entity;
        }

        /// <summary>
        /// Reports whether text parses as a double in the current culture; text too large for a
        /// double still counts as numeric.
        /// </summary>
        private bool isDecimal(string strValue)
        {
            try
            {
                double out1 = Convert.ToDouble(strValue, CultureInfo.CurrentCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return true;
            }
        }

        /// <summary>
        /// Resolves a formatted account number through the shared account lookup for this company
        /// file.
        /// </summary>
        private IAccount GetAccountByIdentifier(string formattedAccountNumber)
        {
            return AccountLookupHelper.GetAccount(_companyFile, formattedAccountNumber);
        }
    }
}
