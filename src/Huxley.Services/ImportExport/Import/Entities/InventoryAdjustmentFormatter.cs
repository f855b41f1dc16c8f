/*
 * Fills an inventory adjustment from the mapped records of one import. The first record supplies
 * the adjustment's own fields, and every record, the first included, becomes one adjustment line.
 * For each record a new line is requested from the inventory adjustment service, filled column by
 * column from the mappings, then appended in record order. Empty line cells leave the line's
 * defaults, a missing location becomes 1, and empty or unreadable dates fall back to today.
 */
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities.Helpers;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.PresentationDomain.Commands.Helpers.InventoryAdjustments;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Entities.Helpers.InventoryAdjustments;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class InventoryAdjustmentFormatter : MultilineImportFormatter<IInventoryAdjustmentEvent>
    {
        /// <summary>
        /// Used only to create the inventory adjustment service that supplies blank lines.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        internal InventoryAdjustmentFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(dataCache)
        {
            this._companyFile = companyFile;
        }

        public override IInventoryAdjustmentEvent SetEntity(IInventoryAdjustmentEvent entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            // False while the first record is read and set after each line is added, so header
            // cases and unlisted properties are applied from the first record only.
            bool flag = false;
            // The service is created once per call and shared by all lines.
            var inventoryAdjustmentEventService = _companyFile.Application.CreateService<IInventoryAdjustmentEventService>(_companyFile);

            foreach (var record in data)
            {
                var inventoryAdjustmentEventLine = inventoryAdjustmentEventService.GetNewLine();

                foreach (var mapping in mappings)
                {
                    string strVal = record.Fields[mapping.ColumnNumber];
                    switch (mapping.Property)
                    {
                        case "EventId":
                            if (flag)
                            {
                                break;
                            }

                            // An empty EventId leaves whatever the entity already had.
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                entity.EventId = strVal;
                            }
                            break;
                        case "IsYearEndAdjustment":
                            if (flag)
                            {
                                break;
                            }

                            // Only an exact uppercase Y sets the year-end flag, and any other text
                            // clears it. Because the DateOccurred case can also set this flag, the
                            // later of the two mappings decides: an N after a starred date clears
                            // it, while a starred date after an N sets it.
                            entity.DateOccurredIs13Period = strVal == "Y";
                            break;
                        case "DateOccurred":
                            if (flag)
                            {
                                break;
                            }

                            if (!string.IsNullOrEmpty(strVal))
                            {
                                // A leading asterisk marks a year-end, thirteenth-period date. It
                                // is stripped before parsing, so an asterisk followed by a date
                                // sets both the flag and the date, and text that does not convert
                                // falls back to today.
                                if (strVal[0] == '*')
                                {
                                    strVal = strVal.Substring(1);
                                    entity.DateOccurredIs13Period = true;
                                    entity.DateOccurred = strVal.ToDateTime() ?? DateUtility.TodayForServices();
                                }
                                else
                                {
                                    entity.DateOccurred = strVal.ToDateTime() ?? DateUtility.TodayForServices();
                                }
                            }
                            else
                            {
                                // An empty date cell gives today rather than leaving the entity's
                                // date unchanged.
                                entity.DateOccurred = DateUtility.TodayForServices();
                            }
                            break;
                        case "Memo":
                            if (flag)
                            {
                                break;
                            }

                            entity.Memo = strVal;
                            break;
                        case "CategoryId":
                            if (flag)
                            {
                                break;
                            }

                            // An empty category leaves the existing CategoryId.
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                entity.CategoryId = strVal.ToInteger();
                            }
                            break;
                        case "ItemId":
                            // Line cells are read from every record, and an empty cell is skipped
                            // so the line keeps the value GetNewLine gave it.
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            inventoryAdjustmentEventLine.ItemId = strVal.ToInteger();
                            break;
                        case "LocationId":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            inventoryAdjustmentEventLine.LocationId = strVal.ToInteger();
                            break;
                        case "Quantity":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            // Quantity maps to UnitCount, and the cell is converted with 0 passed
                            // as the fallback to ToDecimal.
                            inventoryAdjustmentEventLine.UnitCount = strVal.ToDecimal(0);
                            break;
                        case "UnitAmount":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            inventoryAdjustmentEventLine.UnitAmount = strVal.ToDecimal(0);
                            break;
                        case "Amount":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            // The Amount column sets the line's total, not its unit amount.
                            inventoryAdjustmentEventLine.TotalAmount = strVal.ToDecimal(0);
                            break;
                        case "AccountId":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            inventoryAdjustmentEventLine.AccountId = strVal.ToInteger();
                            break;
                        case "JobId":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            inventoryAdjustmentEventLine.JobId = strVal.ToInteger();
                            break;
                        case "Description":
                            if (string.IsNullOrEmpty(strVal))
                            {
                                break;
                            }

                            inventoryAdjustmentEventLine.Description = strVal;
                            break;
                        default:
                            // Any other mapped property is set on the adjustment itself through
                            // SetProperty, and from the first record only.
                            if (!flag)
                            {
                                SetProperty(entity, mapping.Property, strVal);
                            }
                            break;
                    }
                }

                // A line whose location cell is absent or empty is given location 1.
                if (!inventoryAdjustmentEventLine.LocationId.HasValue)
                {
                    inventoryAdjustmentEventLine.LocationId = 1;
                }

                entity.Lines.Add(inventoryAdjustmentEventLine);
                flag = true;
            }

            // The same entity instance is returned; with no records it comes back with no lines
            // added and no header fields set.
            return entity;
        }
    }
}
