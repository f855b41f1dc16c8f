/*
 * Builds a general journal entry from a group of imported records, with one journal line per
 * record. SetEntity reads each record through the column mappings and fills header fields on the
 * entity and amount, account and job fields on a new line. Alongside the lines it gathers parallel
 * per-line lists of tax code, report flag and pre-tax amount, and passes them to the accounting
 * service's SetTax. The entity's lines are then replaced with the tax-calculated ones. Currency
 * lookups are cached per formatter instance through GetCurrencyByCode.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Security;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Turns a group of import records into one general accounting event, with one journal line per
    /// record.
    /// </summary>
    internal class GeneralJournalFormatter : MultilineImportFormatter<IGeneralAccountingEvent>
    {
        private readonly ISAPICompanyFile _companyFile;
        /// <summary>
        /// Keyed by the code text with the default case-sensitive comparer, and it also stores null
        /// results, so a code that isn't found is looked up only once.
        /// </summary>
        private readonly Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();
        /// <summary>
        /// When set, each line's pre-tax amount is derived from its amount plus the summed tax
        /// columns, instead of coming from the InDebitAmount or InCreditAmount columns.
        /// </summary>
        private readonly bool _isHuxleyFormat;

        internal GeneralJournalFormatter(ISAPICompanyFile companyFile, IDataCache dataCache, bool isHuxleyFormat) : base(dataCache)
        {
            _companyFile = companyFile;
            _isHuxleyFormat = isHuxleyFormat;
        }

        public override IGeneralAccountingEvent SetEntity(IGeneralAccountingEvent entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            var generalAccounting = _companyFile.Application.CreateService<IGeneralAccountingService>(_companyFile);
            var generalAccounting1 = _companyFile.Application.CreateService<IGeneralAccountingService>(_companyFile);
            bool is13Period = false;
            // Today's date is the fallback; any parseable DateOccurred field replaces it, and the
            // last such field across all lines wins.
            entity.DateOccurred = DateUtility.TodayForServices();

            // These four lists are indexed by line position and get exactly one entry per record,
            // in the same order the lines are added to entity.Lines.
            var tax = new List<int>();
            var bas = new List<bool>();
            var amount = new List<decimal>();
            var amountForeign = new List<decimal>();

            foreach (var line in data)
            {
                var line1 = generalAccounting.GetLine();
                var basReportType = string.Empty;
                var amountBeforeTax = 0.0M;
                var amountBeforeTaxForeign = 0.0M;
                var lineAmount = 0.0M;
                var lineAmountForeign = 0.0M;
                var taxCodeId = string.Empty;
                var isCredit = false;
                var effectiveAmount = 0.0M;
                var effectiveAmountForeign = 0.0M;

                foreach (var mapping in mappings)
                {
                    // The mapping's column number indexes directly into the record's fields, so
                    // every mapped column must exist on every record.
                    var fieldValue = line.Fields[mapping.ColumnNumber];
                    switch (mapping.Property)
                    {
                        case "Memo":
                            // Only the first non-empty memo across all lines is kept; CategoryId
                            // and EventId below follow the same first-wins rule.
                            if (!string.IsNullOrEmpty(fieldValue) && string.IsNullOrEmpty(entity.Memo)) entity.Memo = fieldValue;
                            break;
                        case "IsYearEndAdjustment":
                            if (!string.IsNullOrEmpty(fieldValue))
                                is13Period = fieldValue == "Y";
                            break;
                        case "DateOccurred":
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                // A leading asterisk marks a year-end (13th period) date and is
                                // stripped before parsing; for example "*30/06/2024" sets the flag
                                // and parses "30/06/2024" with the company culture. A date that
                                // can't be parsed keeps the previous value.
                                if (fieldValue.Substring(0, 1) == "*")
                                {
                                    is13Period = true;
                                    entity.DateOccurred = fieldValue.Substring(1).ToDateTime(_companyFile.Culture.CultureInfo) ?? entity.DateOccurred;
                                }
                                else
                                {
                                    is13Period = false;
                                    entity.DateOccurred = fieldValue.ToDateTime(_companyFile.Culture.CultureInfo) ?? entity.DateOccurred;
                                }
                            }
                            break;
                        case "BasReportType":
                            if (!string.IsNullOrEmpty(fieldValue))
                                basReportType = fieldValue;
                            else
                                basReportType = "S";
                            break;
                        case "Inclusive":
                            if (!string.IsNullOrEmpty(fieldValue) && entity.Properties.All(x => x.Key != EventPropertyKeys.IsTaxInclusiveOnScreen))
                                entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                            break;
                        case "AccountId":
                            line1.AccountId = fieldValue.ToInteger();
                            break;
                        case "Amount":
                            if (!string.IsNullOrEmpty(fieldValue))
                                lineAmount = fieldValue.FormatAndRoundDecimal() ?? 0.0M;
                            break;
                        case "AmountForeign":
                            if (!string.IsNullOrEmpty(fieldValue))
                                lineAmountForeign = fieldValue.FormatAndRoundDecimal() ?? 0.0M;
                            break;
                        // Mappings are applied in order, so when several debit, credit or IsCredit
                        // columns are filled, the last one processed sets both the amount and the
                        // side.
                        case "ExDebitAmount":
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                lineAmount = fieldValue.FormatAndRoundDecimal() ?? lineAmount;
                                isCredit = false;
                            }
                            break;
                        case "ExCreditAmount":
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                lineAmount = fieldValue.FormatAndRoundDecimal() ?? lineAmount;
                                isCredit = true;
                            }
                            break;
                        case "InDebitAmount":
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                amountBeforeTax = fieldValue.FormatAndRoundDecimal() ?? amountBeforeTax;
                                isCredit = false;
                            }
                            break;
                        case "InCreditAmount":
                            if (!string.IsNullOrEmpty(fieldValue))
                            {
                                amountBeforeTax = fieldValue.FormatAndRoundDecimal() ?? amountBeforeTax;
                                isCredit = true;
                            }
                            break;
                        case "IsCredit":
                            if (!string.IsNullOrEmpty(fieldValue))
                                isCredit = fieldValue == "Y";
                            break;
                        case "NonGSTAmount":
                        case "GSTAmount":
                        case "LCTAmount":
                        case "ImportDutyAmount":
                        case "EffectiveTaxAmount":
                            // All the tax-amount columns are summed into one figure; for example
                            // GST 10 plus LCT 5 gives 15.
                            effectiveAmount += fieldValue.FormatAndRoundDecimal() ?? 0.0M;
                            break;
                        case "EffectiveTaxAmountForeign":
                            effectiveAmountForeign += fieldValue.FormatAndRoundDecimal() ?? 0.0M;
                            break;
                        case "JobId":
                            line1.JobId = fieldValue.ToInteger();
                            break;
                        case "TaxCodeId":
                            taxCodeId = fieldValue;
                            break;
                        case "CurrencyCode":
                            var currency = GetCurrencyByCode(fieldValue);
                            if (currency != null)
                            {
                                // A later line's currency code overrides an earlier one, because
                                // it is written to the shared entity.
                                entity.ForeignCurrencyId = currency.Id;
                                entity.ForeignCurrencyCode = currency.Code;
                            }
                            break;
                        case "ExchangeRate":
                            // The last parseable rate wins; an unparseable value keeps the
                            // existing rate.
                            entity.CurrencyExchangeRate = fieldValue.ToDecimal() ?? entity.CurrencyExchangeRate;
                            break;
                        case "CategoryId":
                            if (!string.IsNullOrEmpty(fieldValue) && !entity.CategoryId.HasValue)
                                entity.CategoryId = fieldValue.ToInteger();
                            break;
                        case "EventId":
                            if (!string.IsNullOrEmpty(fieldValue) && string.IsNullOrEmpty(entity.EventId))
                                entity.EventId = fieldValue;
                            break;
                        case "Description":
                            line1.Description = fieldValue;
                            break;
                        default:
                            SetProperty(entity, mapping.Property, fieldValue);
                            break;
                    }
                }
                line1.IsCredit = isCredit;

                // ForeignCurrencyId may have been set while processing this record or any earlier
                // one.
                if (entity.ForeignCurrencyId.HasValue)
                {
                    line1.AmountForeign = lineAmountForeign;
                    // The local amount is derived from the foreign amount, and a missing rate
                    // counts as 1. For example, 100 foreign at rate 0.8 gives 125 local before
                    // rounding.
                    line1.Amount.Value = (lineAmountForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1.0M)).RoundLocalCurrency();
                }
                else
                    line1.Amount.Value = lineAmount;

                entity.Lines.Add(line1);

                if (_isHuxleyFormat)
                {
                    // The sign of the summed tax is dropped before it is added. For example, a
                    // line amount of 100 with tax of -10 gives a pre-tax amount of 110. Outside
                    // this format, the foreign pre-tax amount stays 0.
                    amountBeforeTax = lineAmount + (effectiveAmount > 0 ? effectiveAmount : -1 * effectiveAmount);
                    amountBeforeTaxForeign = lineAmountForeign + (effectiveAmountForeign > 0 ? effectiveAmountForeign : -1 * effectiveAmountForeign);
                }
                tax.Add(taxCodeId.ToInteger(0));
                // The flag is true only when the report type is exactly "S".
                bas.Add(basReportType == "S");
                amount.Add(amountBeforeTax);
                amountForeign.Add(amountBeforeTaxForeign);
            }

            // The foreign pre-tax amounts are passed to SetTax only for this format with a foreign
            // currency; otherwise the local amounts are used.
            amount = _isHuxleyFormat && entity.ForeignCurrencyId.HasValue ? amountForeign : amount;
            var entityCalculatedTax = generalAccounting1.SetTax(entity, tax.ToArray(), bas.ToArray(), amount.ToArray(), true);

            if (entity.ForeignCurrencyId.HasValue)
                _companyFile.Application.CreateService<IGeneralAccountingServiceDistributeRemainder>(_companyFile)?.DistributeRemainders(entity);

            // The calculated lines are copied to a list before Clear, so clearing entity.Lines
            // can't disturb them even if SetTax returned the same entity.
            var lines = entityCalculatedTax.Lines.ToList();
            entity.Lines.Clear();
            lines.ForEach(entity.Lines.Add);

            // Holds the value from the last IsYearEndAdjustment or DateOccurred column processed
            // across all lines.
            entity.DateOccurredIs13Period = is13Period;

            return entity;
        }

        /// <summary>
        /// Returns null for a blank code without calling the service; otherwise it resolves the
        /// code once and serves later requests from the cache.
        /// </summary>
        protected ICurrency GetCurrencyByCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return null;
            if (!_currencyCache.ContainsKey(code))
                _currencyCache.Add(code, _companyFile.Application.CreateService<ICurrencyService>(_companyFile).GetCurrencyByCode(code));
            return _currencyCache[code];
        }
    }
}
