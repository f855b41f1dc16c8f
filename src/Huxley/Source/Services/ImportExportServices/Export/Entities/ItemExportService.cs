/*
 * Exports inventory item details through the shared ExportService base with a plain line
 * formatter. FormatProperties then rewrites quantity-break, price-level-break and price fields of
 * the first record into fixed text forms. ItemExportFormatter adds nothing to LineExportFormatter
 * beyond taking the company file, and GetFormatter builds a new one on each call. No stream
 * offsets are tracked here, so the service holds no state between entities.
 */
using VALNEVIK.Huxley.ApplicationServices.BusinessServices;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class ItemExportFormatter : LineExportFormatter<IItemDetail>
    {
        public ItemExportFormatter(ISAPICompanyFile companyFile)
            : base(companyFile)
        {
        }
    }

    [RegisterProfiledType(typeof(IItemExportService))]
    [EndpointContract(typeof(IItemExportService))]
    public class ItemExportService : ExportService<IItemDetail, IItemPresentationExportService>, IItemExportService
    {
        public ItemExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<IItemDetail> GetFormatter(object[] parameters)
        {
            return new ItemExportFormatter(CompanyFile);
        }

        /// <summary>
        /// Only the first record in records is changed, in place; mappings whose property is not
        /// listed below pass through untouched.
        /// </summary>
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            IRecord record = records.FirstOrDefault();

            foreach (var mapping in mappings)
            {
                string fieldValue = record.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {
                    case "QuantityBreak1":
                    case "QuantityBreak2":
                    case "QuantityBreak3":
                    case "QuantityBreak4":
                    case "QuantityBreak5":
                        // Blank quantity breaks become 0; any other value is kept exactly as the
                        // formatter wrote it and is not reparsed.
                        if (string.IsNullOrEmpty(fieldValue))
                            record.Fields[mapping.ColumnNumber] = "0";
                        else
                            continue;
                        break;

                    case "PriceLevelABreak1":
                    case "PriceLevelABreak2":
                    case "PriceLevelABreak3":
                    case "PriceLevelABreak4":
                    case "PriceLevelABreak5":
                    case "PriceLevelBBreak1":
                    case "PriceLevelBBreak2":
                    case "PriceLevelBBreak3":
                    case "PriceLevelBBreak4":
                    case "PriceLevelBBreak5":
                    case "PriceLevelCBreak1":
                    case "PriceLevelCBreak2":
                    case "PriceLevelCBreak3":
                    case "PriceLevelCBreak4":
                    case "PriceLevelCBreak5":
                    case "PriceLevelDBreak1":
                    case "PriceLevelDBreak2":
                    case "PriceLevelDBreak3":
                    case "PriceLevelDBreak4":
                    case "PriceLevelDBreak5":
                    case "PriceLevelEBreak1":
                    case "PriceLevelEBreak2":
                    case "PriceLevelEBreak3":
                    case "PriceLevelEBreak4":
                    case "PriceLevelEBreak5":
                    case "PriceLevelFBreak1":
                    case "PriceLevelFBreak2":
                    case "PriceLevelFBreak3":
                    case "PriceLevelFBreak4":
                    case "PriceLevelFBreak5":
                        // Five breaks for each of price levels A to F, thirty cases that share one
                        // rule.
                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            record.Fields[mapping.ColumnNumber] = "0";
                        }
                        else
                        {
                            // The pattern has no required digits, so leading zeros and trailing
                            // fraction zeros drop out and at most four decimals remain. Under the
                            // current culture, 12.50 becomes 12.5, 0.25 becomes .25, and 19.123456
                            // rounds to 19.1235.
                            record.Fields[mapping.ColumnNumber] = Decimal.Parse(fieldValue, NumberStyles.Any).ToString("#######.####");
                            // A zero value formats to an empty string under that pattern; this
                            // check turns it back into 0.
                            if (record.Fields[mapping.ColumnNumber] == string.Empty)
                                record.Fields[mapping.ColumnNumber] = "0";
                        }
                        break;

                    case "BaseSellingPrice":
                    case "StandardCost":
                        // A blank price stays blank rather than becoming a zero amount.
                        if (!string.IsNullOrEmpty(fieldValue))
                        {
                            // C2 takes the UI culture's currency symbol and two decimals, so 19.9
                            // becomes $19.90 under en-US. The parse uses the current culture,
                            // which can differ from the UI culture.
                            record.Fields[mapping.ColumnNumber] = Decimal.Parse(fieldValue, NumberStyles.Any).ToString("C2", System.Globalization.CultureInfo.CurrentUICulture);
                        }
                        break;
                };
            }
        }
    }
}
