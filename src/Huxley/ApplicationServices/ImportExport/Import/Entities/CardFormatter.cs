/*
 * Fills an ICard from one imported record. Each mapped column is offered first to a
 * CardFormatterHelper, and to the base SetProperty only when the helper declines it. After every
 * column is applied, the helper finalizes its values, and the name it collected is trimmed and cut
 * to length as either an individual or a company name. Customers whose invoice delivery is Unknown
 * get Print. In Australian or New Zealand files, a regional tax code fills any customer or
 * supplier tax and freight tax code ids that are still new.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.RealTime.DataAccessProvider;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.Context;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class CardFormatter : LineImportFormatter<ICard>
    {
        /// <summary>
        /// Length caps used by mtdInitCardInfo: an individual's trimmed name is cut to 30
        /// characters and a company name to 50.
        /// </summary>
        private const Int32 IndividualNameMaxLength = 30;
        private const Int32 CompanyNameMaxLength = 50;
        private ISAPICompanyFile companyFile;

        internal CardFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(dataCache)
        {
            this.companyFile = companyFile;
        }

        public override ICard SetEntity(ICard entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            // Only the first record is read; any further records in data are ignored.
            var record = data.FirstOrDefault();

            var icardService = companyFile.Application.CreateService<IIntCardService>(companyFile);

            CardFormatterHelper cardFormatterHelper = new CardFormatterHelper(companyFile, entity, icardService);

            foreach (var map in mappings)
            {
                // ColumnNumber indexes into the record's fields, so each mapping pulls one
                // column's text.
                var val = record.Fields[map.ColumnNumber];
                // A false return means the helper did not handle this property, so the generic
                // base setter applies the value instead.
                if (!cardFormatterHelper.SetPropertyValue(map.Property, val))
                { SetProperty(entity, map.Property, val); }
            }

            // Runs after the loop so the helper acts on every mapped value at once.
            cardFormatterHelper.UpdateEntityValues();

            // The helper's collected name decides between individual and company naming.
            mtdInitCardInfo(entity, cardFormatterHelper.PropertyValueName);


            if (entity != null && entity.Type == CardType.Customer)
            {
                var customerDetails = (entity as ICustomer).SellingDetails;
                // Print is applied only when the delivery is Unknown, so a value set from the file
                // is kept.
                if (customerDetails.InvoiceDelivery == DocumentAction.Unknown)
                {
                    customerDetails.InvoiceDelivery = DocumentAction.Print;
                }
            }

            TaxCodeHelper taxCodeHelper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            ITaxCode taxCode = null;
            // Only these two regions pick a code; in any other region taxCode stays null and no
            // tax defaults are applied.
            if (this.companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia)
            {
                taxCode = taxCodeHelper.GetTaxCodeByCode("GST");
            }
            else if (this.companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand)
            {
                taxCode = taxCodeHelper.GetTaxCodeByCode("S");
            }

            if (taxCode != null)
            {
                if (entity.Type == CardType.Customer)
                {
                    var customerDetails = (entity as ICustomer).SellingDetails;
                    // Only ids for which IsNew() is true are replaced, so tax codes already mapped
                    // from the file are preserved.
                    if (customerDetails.TaxCodeId.IsNew())
                    {
                        customerDetails.TaxCodeId = taxCode.Id;
                    }

                    if (customerDetails.FreightTaxCodeId.IsNew())
                    {
                        customerDetails.FreightTaxCodeId = taxCode.Id;
                    }
                }
                else if (entity.Type == CardType.Supplier)
                {
                    var supplierBDetails = (entity as ISupplier).BuyingDetails;
                    if (supplierBDetails.TaxCodeId.IsNew())
                    {
                        supplierBDetails.TaxCodeId = taxCode.Id;
                    }

                    if (supplierBDetails.FreightTaxCodeId.IsNew())
                    {
                        supplierBDetails.FreightTaxCodeId = taxCode.Id;
                    }
                }

            }

            return entity;
        }

        /// <summary>
        /// Example: with Name2 "Smith" and EntityName "  Jane  ", the card becomes individual with
        /// Name "Jane". With blank Name2 and a 60-character name, CompanyName gets the first 50
        /// characters. A null or empty EntityName leaves the card unchanged.
        /// </summary>
        private void mtdInitCardInfo(ICard entity, String EntityName)
        {
            if (!String.IsNullOrEmpty(EntityName))
            {
                if (entity.Name2.Trim().Length > 0)
                {
                    entity.IsIndividual = true;
                    if (EntityName.Trim().Length > IndividualNameMaxLength)
                    {
                        entity.Name = EntityName.Trim().Substring(0, IndividualNameMaxLength);
                    }
                    else
                    {
                        entity.Name = EntityName.Trim();
                    }

                }
                else
                {
                    entity.IsIndividual = false;
                    if (EntityName.Trim().Length > CompanyNameMaxLength)
                    {
                        entity.CompanyName = EntityName.Trim().Substring(0, CompanyNameMaxLength);
                    }
                    else
                    {
                        entity.CompanyName = EntityName.Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Calls action only for non-empty text and reports whether it did.
        /// </summary>
        private bool SetStringValue(string value, Action<string> action)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            action(value);
            return true;
        }

        /// <summary>
        /// Parses with default integer styles, so text such as "1,000" or "12.5" fails and returns
        /// false without calling action.
        /// </summary>
        private bool SetIntValue(string value, Action<int> action)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            int intValue = 0;
            if (Int32.TryParse(value, out intValue))
            {
                action(intValue);
                return true;
            }

            return false;
        }

        private bool SetDoubleValue(string value, Action<double> action)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            double doubleValue = 0;
            // NumberStyles.Any with a null provider uses the current culture, accepting currency
            // symbols, group separators, exponents and parentheses for negatives.
            if (Double.TryParse(value, NumberStyles.Any, null, out doubleValue))
            {
                action(doubleValue);
                return true;
            }

            return false;
        }

        private bool SetDecimalValue(string value, Action<decimal> action)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            Decimal decimalValue = 0;
            // Same rules as SetDoubleValue, but yields a decimal, which avoids binary rounding of
            // money amounts.
            if (Decimal.TryParse(value, NumberStyles.Any, null, out decimalValue))
            {
                action(decimalValue);
                return true;
            }

            return false;
        }
    }
}
