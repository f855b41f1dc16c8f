/*
 * Exports account details as text lines and rewrites some raw column values into readable text
 * before they are written. The shared ExportService builds one record per account with
 * AccountExportFormatter. It then calls FormatProperties, which changes that record in place: it
 * maps coded account types and cash flow classifications to labels and upper-cases two banking
 * name fields. Columns not named in the switch pass through unchanged.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    [RegisterProfiledType(typeof(IAccountExportService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(IAccountExportService))]
    public class AccountExportService : ExportService<IAccountDetails, IAccountPresentationExportService>, IAccountExportService
    {
        public AccountExportService(ICompanyFile cf) : base(cf)
        {
            
        }

        /// <summary>
        /// Uses the plain line formatter, so each account yields a single record whose fields
        /// follow the mapping order.
        /// </summary>
        protected override IExportFormatter<IAccountDetails> GetFormatter(object[] parameters)
        {
            return new AccountExportFormatter(CompanyFile);
        }

        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // Only the first record is rewritten; the line formatter used here produces exactly
            // one record per entity.
            var record = records.FirstOrDefault();

            foreach (PropertyMapping mapping in mappings)
            {
                // Fields are read and written by ColumnNumber, so that number must match the
                // field's position in the record the formatter built from the same mappings.
                var value = record.Fields[mapping.ColumnNumber];
                var propertyName = mapping.Property;
                switch (propertyName)
                {
                    case "AccountType":
                        if(string.IsNullOrEmpty(value))
                            break;
                        // A leading "1" selects the short table, keyed on the second character
                        // alone, and any later characters are ignored; so "12" and "125" both
                        // become "Liability".
                        if (value.Substring(0, 1) == "1")
                        {
                            value = value.Substring(1, 1);
                            switch (value)
                            {
                                // Code "7" blanks the column, and any second character outside the
                                // listed cases leaves the raw value in place.
                                case "0": record.Fields[mapping.ColumnNumber] = "Unknown"; break;
                                case "1": record.Fields[mapping.ColumnNumber] = "Asset"; break;
                                case "2": record.Fields[mapping.ColumnNumber] = "Liability"; break;
                                case "3": record.Fields[mapping.ColumnNumber] = "Equity"; break;
                                case "4": record.Fields[mapping.ColumnNumber] = "Income"; break;
                                case "5": record.Fields[mapping.ColumnNumber] = "Cost of Sales"; break;
                                case "6": record.Fields[mapping.ColumnNumber] = "Expense"; break;
                                case "7": record.Fields[mapping.ColumnNumber] = ""; break;
                                case "8": record.Fields[mapping.ColumnNumber] = "Other Income"; break;
                                case "9": record.Fields[mapping.ColumnNumber] = "Other Expense"; break;
                            }
                            break;
                        }

                        // For any other first character, that character is dropped and the rest is
                        // looked up whole: "05" becomes "Other Asset" and "013" becomes "Cost of
                        // Sales". A remainder that is not listed keeps the raw value.
                        value = value.Substring(1, value.Length - 1);
                        switch (value)
                        {
                            case "0":  record.Fields[mapping.ColumnNumber] = "Unknown"; break;
                            case "1":  record.Fields[mapping.ColumnNumber] = "Bank"; break;
                            case "2":  record.Fields[mapping.ColumnNumber] = "Accounts Receivable"; break;
                            case "3":  record.Fields[mapping.ColumnNumber] = "Other Current Asset"; break;
                            case "4":  record.Fields[mapping.ColumnNumber] = "Fixed Asset"; break;
                            case "5":  record.Fields[mapping.ColumnNumber] = "Other Asset"; break;
                            case "6":  record.Fields[mapping.ColumnNumber] = "Credit Card"; break;
                            case "7":  record.Fields[mapping.ColumnNumber] = "Accounts Payable"; break;
                            case "8":  record.Fields[mapping.ColumnNumber] = "Other Current Liability"; break;
                            case "9":  record.Fields[mapping.ColumnNumber] = "Long Term Liability"; break;
                            case "10": record.Fields[mapping.ColumnNumber] = "Other Liability"; break;
                            case "11": record.Fields[mapping.ColumnNumber] = "Equity"; break;
                            case "12": record.Fields[mapping.ColumnNumber] = "Income"; break;
                            case "13": record.Fields[mapping.ColumnNumber] = "Cost of Sales"; break;
                            case "14": record.Fields[mapping.ColumnNumber] = "Expense"; break;
                            case "15": record.Fields[mapping.ColumnNumber] = "Other Income"; break;
                            case "16": record.Fields[mapping.ColumnNumber] = "Other Expense"; break;
                        }
                        break;
                    case "ClassificationForStatementOfCashFlow":
                        if (string.IsNullOrEmpty(value))
                            break;

                        var defaultAccountSettingService = ((ICompanyFile)CompanyFile).DefaultAccountSettingsService;
                        var settings = defaultAccountSettingService.GetDefaultAccounts();
                        
                        if (settings.Count() > 0)
                        {
                            settings.Where(accountSetting => accountSetting.SettingType == DefaultAccountSettingType.CashFlowOperatingActivities).First();
                        }
                        // The stored code becomes a single letter: "0" becomes "O", "1" becomes
                        // "I" and "2" becomes "F". Other codes stay as they are.
                        switch (value)
                        {
                            case "0": record.Fields[mapping.ColumnNumber] = "O"; break;
                            case "1": record.Fields[mapping.ColumnNumber] = "I"; break;
                            case "2": record.Fields[mapping.ColumnNumber] = "F"; break;
                        }
                        break;
                    // Both banking name fields are exported in upper case using the current
                    // culture; empty values are left alone.
                    case "BankingDetails.BankDetails.BankAccountName":
                    case "BankingDetails.CompanyTradingName":
                        if (!string.IsNullOrEmpty(value))
                        {
                            record.Fields[mapping.ColumnNumber] = value.ToUpper();
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
