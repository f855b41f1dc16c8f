/*
 * Builds one general journal entry from a group of import records, where each record becomes one
 * journal line obtained from the accounting service. The first record also supplies header values
 * such as event id, currency, exchange rate and any unhandled mapped property. Date, category and
 * year-end flag are rewritten by any later record that carries a value. After all records are
 * read, job ids on every line may be cleared depending on a company preference.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    class TransactionJournalFormatter : MultilineImportFormatter<IGeneralAccountingEvent>
    {
        /// <summary>
        /// Services are created from this company file, not from the companyFile parameter passed
        /// to SetEntity.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        internal TransactionJournalFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(dataCache)
        {
            _companyFile = companyFile;
        }

        public override IGeneralAccountingEvent SetEntity(IGeneralAccountingEvent entity, IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile)
        {
            // Stays false until the end of the first record, so header-only fields are read from
            // that record alone.
            var headerProcessed = false;

            var lineformatter = new TransactionJournalLineFormatter(Cache);

            var service = _companyFile.Application.CreateService<IGeneralAccountingService>(_companyFile);

            // Set by any record whose JobId column is empty and never reset, so one such record
            // affects the whole entry.
            var requiredJob = false;

            foreach (var record in data)
            {
                // Per-record defaults. isZero starts true, so a record whose amount columns are
                // all empty produces no line. The rate stays 0 when no Rate column is mapped.
                var isCredit = false;
                var amount = new decimal();
                string foreignCurrencyCode = null;
                var currencyExchangeRate = new decimal();

                var isZero = true;

                var line = service.GetLine();

                foreach (var mapping in mappings)
                {
                    var strValue = record.Fields[mapping.ColumnNumber];

                    switch (mapping.Property)
                    {
                        case "EventId":
                            // Only the first record's event id is used.
                            if (!headerProcessed && !string.IsNullOrEmpty(strValue))
                            {
                                entity.EventId = strValue;
                            }
                            break;
                        case "DateOccurred":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // Do we have entered Period?
                                if (strValue.StartsWith("*"))
                                {
                                    entity.DateOccurredIs13Period = true;
                                    strValue = strValue.TrimStart(new [] {'*'});
                                }

                                // Any later record with a date overwrites the header date, so the
                                // last non-empty date wins.
                                entity.DateOccurred = strValue.ToDateTime() ?? DateUtility.TodayForServices();
                            }
                            else if (!headerProcessed)
                            {
                                entity.DateOccurred = DateUtility.TodayForServices();
                            }
                            break;
                        case "IsYearEndAdjustment":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // Whichever of this column and a starred date is mapped later sets
                                // the flag. "Y" means true and any other non-empty text means
                                // false.
                                entity.DateOccurredIs13Period = strValue == "Y";
                            }
                            break;
                        case "Memo":
                            // The memo is filled once. If the first Memo value read is empty, the
                            // default text is stored and later records cannot replace it.
                            if (string.IsNullOrEmpty(entity.Memo))
                            {
                                if (!string.IsNullOrEmpty(strValue))
                                {
                                    entity.Memo = strValue;
                                }
                                else
                                {
                                    entity.Memo = "Imported Journal Entry";
                                }
                            }
                            break;
                        case "CurrencyId":
                            // "%local%" is treated the same as an empty value, meaning no foreign
                            // currency.
                            if (!string.IsNullOrEmpty(strValue) && strValue != "%local%")
                            {
                                foreignCurrencyCode = strValue;
                            }
                            break;
                        case "Rate":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // When parsing fails, TryParse leaves the rate at 0, not at the
                                // default of 1 used for an empty value.
                                decimal.TryParse(strValue, out currencyExchangeRate);
                            }
                            else
                            {
                                currencyExchangeRate = decimal.One;
                            }
                            break;
                        case "CategoryId":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                entity.CategoryId = strValue.ToInteger() ?? entity.CategoryId;
                            }
                            break;
                        case "JobId":
                            if (string.IsNullOrEmpty(strValue))
                            {
                                // The line's JobId is left as the service supplied it.
                                requiredJob = true;
                            }
                            else
                            {
                                line.JobId = strValue.ToInteger();
                            }
                            break;
                        case "AccountId":
                            line.AccountId = strValue.ToInteger();
                            break;
                        case "Amount":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                amount = strValue.ToDecimal() ?? 0;
                                // Only this column can mark a line as zero. A zero amount here
                                // drops the line.
                                isZero = amount == decimal.Zero;
                            }
                            break;
                        case "IsCredit":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                isCredit = strValue == "Y";
                            }
                            break;
                        case "InDebitAmount":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // Debit and credit columns always mark the line non-zero, so "0"
                                // here still adds a line with amount 0. If several amount columns
                                // have values, the one mapped last sets both the amount and the
                                // side.
                                amount = strValue.ToDecimal() ?? 0;
                                isCredit = false;
                                isZero = false;
                            }
                            break;
                        case "InCreditAmount":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                amount = strValue.ToDecimal() ?? 0;
                                isCredit = true;
                                isZero = false;
                            }
                            break;
                        case "Description":
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // The line formatter applies the description to the line.
                                lineformatter.SetProperty(line, mapping.Property, strValue);
                            }
                            break;
                        default:
                            if (!headerProcessed)
                            {
                                // Unhandled properties are set on the entity by the base
                                // formatter, from the first record only.
                                SetProperty(entity, mapping.Property, strValue);
                            }
                            break;
                    }
                }

                // These are applied after all columns are read, so the final values of the debit
                // and credit columns take effect.
                line.IsCredit = isCredit;
                line.Amount.Value = amount;

                // A dropped line still lets the first record supply header values.
                if (!isZero)
                {
                    entity.Lines.Add(line);
                }

                if (!headerProcessed)
                {
                    // Currency and rate come only from the first record.
                    entity.ForeignCurrencyCode = foreignCurrencyCode;
                    entity.CurrencyExchangeRate = currencyExchangeRate;
                }
                headerProcessed = true;
            }

            // When any record lacked a job and the company preference to warn about unassigned
            // jobs is on, job ids are removed from every line, including lines whose records did
            // name a job.
            if (requiredJob && (_companyFile.Application.CreateService<ICompanyPreferencesService>(_companyFile).GetPreferences() as IIntCompanyPreferences).WarnTransactionNoJobAssigned)
            {
                foreach (var line in entity.Lines)
                {
                    line.JobId = null;
                }
            }

            return entity;
        }
    }
}
