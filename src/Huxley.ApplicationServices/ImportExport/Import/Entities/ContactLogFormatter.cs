/*
 * Copies the mapped columns of one import record onto a contact log entity, leaving a property
 * unchanged when its cell is empty. Dates are read with ToDateTime and elapsed time as a whole
 * number. A Y in the remove-from-alert column clears the next contact date after all other columns
 * have been applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class ContactLogFormatter : LineImportFormatter<IContactLog>
    {
        private const string FreightTaxStandard = "N-T";
        private const string FreightTaxGST = "GST";
        private ISAPICompanyFile companyFile;

        internal ContactLogFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base( dataCache)
        {
            this.companyFile = companyFile;
        }

        /// <summary>
        /// Only the first record of data is read, so data must hold at least one record. Mappings
        /// whose property is not named in the switch are skipped without error.
        /// </summary>
        public override IContactLog SetEntity(IContactLog entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            var record = data.FirstOrDefault();

            var removeFromAlertList = false;

            foreach (var mapping in mappings)
            {
                var columnValue = record.Fields[mapping.ColumnNumber];
                switch (mapping.Property)
                {
                    case "ContactName":
                        if (string.IsNullOrEmpty(columnValue)) break;

                        entity.ContactName = columnValue;
                        break;

                    case "Date":
                        if (string.IsNullOrEmpty(columnValue)) break;

                        // An unreadable contact date falls back to today instead of keeping the
                        // entity's previous date.
                        entity.ContactDate = columnValue.ToDateTime() ?? DateUtility.TodayForServices();
                        break;

                    case "Notes":
                        if( string.IsNullOrEmpty(columnValue)) break;

                        entity.Notes = columnValue;
                        break;

                    case "ElapsedTime":
                        if (string.IsNullOrEmpty(columnValue)) break;

                        // Expects plain minutes, which is the form ValidateTime in
                        // ContactLogImportServices rewrites valid elapsed times into; 0 is the
                        // fallback passed to ToInteger.
                        entity.ElapseTime = columnValue.ToInteger(0);
                        break;

                    case "ReContactDate":
                        if (string.IsNullOrEmpty(columnValue)) break;

                        // Unlike Date, there is no fallback to today here: whatever ToDateTime
                        // returns, including null, is stored.
                        entity.NextContactDate = columnValue.ToDateTime();
                        break;

                    case "RemoveFromContactAlert":
                        // Only an exact uppercase "Y" sets the flag; any other value, including an
                        // empty cell, leaves it false.
                        removeFromAlertList = columnValue == "Y";
                        break;

                    //Case other fields not included in import file or not support import
                    case "Name":
                    case "ContactLogRecordId":
                        break;

                }
            }

            // Runs after the loop so it overrides any ReContactDate column, whatever order the
            // mappings come in.
            if (removeFromAlertList)
                entity.NextContactDate = null;

            return entity;
        }
        private bool isDecimal(string strValue)
        {
            try
            {
                Convert.ToDouble(strValue, System.Globalization.CultureInfo.CurrentCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
