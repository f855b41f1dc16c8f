/*
 * Builds a cash payment event from one group of imported CSV records: the first record fills the
 * header (account, payee, address, date, currency and other header properties), and each later
 * record becomes one allocation line with its amount, account, job, description and tax. SetEntity
 * walks the records in order and, within each, the column mappings, routing each value through a
 * switch on the mapped property name and a headerProcessed flag that flips after the first record.
 * Tax codes are looked up through the tax code service and cached for the duration of a call,
 * while currencies are cached on the instance across calls. The memo field keeps the first
 * non-empty memo found in any record and is cleared before SetEntity returns.
 */
using VALNEVIK.Huxley.API.Core;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Utilities;
using System.Collections.Generic;
using VALNEVIK.Huxley.Services.API.Info;


namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// This class is concerned with the importing of data entered into a spreadsheet and subsequently 
    /// saved as a csv file being imported into VALNEVIK. 
    /// </summary>
    internal class CashPaymentFormatter : MultilineImportFormatter<ICashPaymentEvent> 
    {
        private readonly ISAPICompanyFile _companyFile;
        /// <summary>
        /// Holds state across the records of one SetEntity call, because a memo may come from any
        /// record. It is reset at the end of the call so the next imported event does not inherit
        /// it.
        /// </summary>
        private string memo = "";
        /// <summary>
        /// Keyed by the raw currency code and kept for the formatter's lifetime, so each code hits
        /// the currency service at most once. Null results are cached as well, so an unknown code
        /// is not looked up again.
        /// </summary>
        private readonly Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CashPaymentFormatter"/> class.
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="dataCache">The data cache.</param>
        internal CashPaymentFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(dataCache)
        {
            _companyFile = companyFile;
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Sets the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="data">The data.</param>
        /// <param name="mappings">The mappings.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public override ICashPaymentEvent SetEntity(ICashPaymentEvent entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            //SPEND PAYMENT DETAILS /////////////////////
            var headerProcessed = false;

            // Uses the base class cache so line properties such as JobId and Description resolve
            // the same way as in other line imports.
            CashPaymentLineFormatter lineFormatter = new CashPaymentLineFormatter(Cache);
            ICashPaymentService writeService = _companyFile.Application.CreateService<ICashPaymentService>(_companyFile); 
            var taxCodeService = _companyFile.Application.CreateService<ITaxCodeService>(_companyFile);
            // Local to this call, keyed by the tax code text as imported. A null lookup result is
            // stored too, and the later null check skips tax for that code.
            var taxCodeCache = new Dictionary<string, ITaxCode>();
            
            // Today's date is a default that a DateOccurred mapping can overwrite further down.
            entity.DateOccurred = VALNEVIK.Huxley.Utilities.DateUtility.TodayForServices();
            
            // Materialised once because the mappings are scanned with Any/Single and then iterated
            // for every record.
            var mappingsList = mappings.ToList();

            foreach (var record in data)
            {
                var acctNo = string.Empty;
                var allocAcctNo = string.Empty;

                var taxCodeNo = string.Empty;
                decimal effectiveTaxAmount = 0;

                int? payeeNo = null;
                var payeeAddress1 = string.Empty;
                var payeeAddress2 = string.Empty;
                var payeeAddress3 = string.Empty;
                var payeeAddress4 = string.Empty;
                bool dateOccuredIs13Period = false;

                //currency support
                if (!headerProcessed) {
                    if (mappingsList.Any(a => a.Property.Equals("CurrencyCode")))
                    {
                        // Any followed by Single means two mappings for CurrencyCode would make
                        // Single throw. A blank or whitespace code returns null and leaves the
                        // event in local currency.
                        var mapping = mappingsList.Single(a => a.Property.Equals("CurrencyCode"));
                        var currencyCode = record.Fields[mapping.ColumnNumber];
                        var currency = GetCurrencyByCode(currencyCode);
                        if (currency != null)
                        {
                            entity.ForeignCurrencyId = currency.Id;
                            entity.ForeignCurrencyCode = currency.Code;
                            var exchangeRate = "";
                            if (mappingsList.Any(a => a.Property.Equals("ExchangeRate"))) {
                                var imapping = mappingsList.Single(a => a.Property.Equals("ExchangeRate"));
                                exchangeRate = record.Fields[imapping.ColumnNumber];
                            }
                            // With no ExchangeRate mapping, the empty string is passed to
                            // ToDecimal(1).
                            entity.CurrencyExchangeRate = exchangeRate.ToDecimal(1);
                        }
                    }
                }

                // A new line is created for every record, including the header record. That header
                // line is never added to the event, so JobId or Description values on the header
                // row are discarded.
                var line = writeService.GetNewLine();

                foreach (var propertyMapping in mappingsList)
                {
                    var val = record.Fields[propertyMapping.ColumnNumber];

                    switch (propertyMapping.Property)
                    {
                        case "AccountId":
                            acctNo = val;
                            break;
                        case "Inclusive":
                            // Any non-empty text, whatever it says, marks the event as tax
                            // inclusive. Only the header record is considered.
                            if (string.IsNullOrEmpty(val) == false && headerProcessed == false)
                            {
                                if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                                    entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                                else
                                    entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                            }
                            break;
                        case "FirstName":
                        case "LastName":
                            // FirstName, LastName, CardId and RecordId all write payeeNo, so for a
                            // record with several of them filled, the mapping that comes last in
                            // the list wins. Only the header record's payeeNo is used, at the
                            // CardId assignment below.
                            if (!string.IsNullOrEmpty(val))
                                payeeNo = val.ToInteger();
                            break;
                        case "Address1":
                            payeeAddress1 = val;
                            break;
                        case "Address2":
                            payeeAddress2 = val;
                            break;
                        case "Address3":
                            payeeAddress3 = val;
                            break;
                        case "Address4":
                            payeeAddress4 = val;
                            break;
                        case "Memo" :
                            // The first non-empty memo across all records is kept. Later memos,
                            // including those on line records, are ignored.
                            if (string.IsNullOrEmpty(memo) && string.IsNullOrEmpty(val) == false) memo = val;
                            break;
                        case "AllocationAccountId":
                            allocAcctNo = val;
                            break;
                        case "Amount":
                            if (headerProcessed)
                            {
                                var valuemain = val.ToDecimal(0);
                                
                                // In foreign currency, the imported figure is the foreign amount
                                // and the local amount is derived from it. For example, 110 at an
                                // exchange rate of 0.5 gives 110 / 0.5 = 220 before local
                                // rounding.
                                if (entity.ForeignCurrencyId.HasValue) {
                                    line.AmountForeign = valuemain;
                                    line.Amount.Value = RoundingUtility.RoundLocalCurrency(valuemain / entity.CurrencyExchangeRate.GetValueOrDefault(1));
                                } else
                                    line.Amount.Value = valuemain;
                            }
                            break;
                        case "JobId":
                            lineFormatter.SetProperty(line, propertyMapping.Property, val);
                            break;
                        case "TaxCodeId":
                            if (headerProcessed) taxCodeNo = val;
                            break;
                        case "NonGSTAmount":
                        case "ImportDutyAmount":
                        case "EffectiveTaxAmount":
                            // These three columns are summed into one tax figure for the line. For
                            // example, NonGSTAmount 5 and ImportDutyAmount 2 give 7, which later
                            // replaces the computed tax component amount.
                            if (!string.IsNullOrEmpty(val) && headerProcessed)
                                effectiveTaxAmount += val.ToDecimal().GetValueOrDefault();
                            break;
                        case "Description":
                            lineFormatter.SetProperty(line, propertyMapping.Property, val);
                            break;
                        case "ChequeAlreadyPrinted":
                            // `continue` moves on to the next mapping, which here has the same
                            // effect as break. Any non-empty value in any record sets the flag,
                            // and nothing clears it.
                            if (string.IsNullOrEmpty(val)) continue;
                            entity.ChequeAlreadyPrinted = true;
                            break;
                        case "CategoryId":
                            if (headerProcessed || string.IsNullOrEmpty(val)) continue;
                            entity.CategoryId = val.ToInteger();
                            break;
                        case "CardId":
                            if (string.IsNullOrEmpty(val)) continue;
                            payeeNo = val.ToInteger();
                            break;
                        case "RecordId":
                            if (string.IsNullOrEmpty(val)) continue;
                            payeeNo = val.ToInteger();
                            break;
                        case "DeliveryIntention":
                            if (headerProcessed || string.IsNullOrEmpty(val)) continue;
                            switch (val)
                            {
                                case "P": entity.DocumentActionIntended = DocumentAction.Print; break;
                                case "E": entity.DocumentActionIntended = DocumentAction.Email; break;
                                case "B": entity.DocumentActionIntended = DocumentAction.Both; break;
                                // Letters other than P, E, B or A leave DocumentActionIntended
                                // unchanged.
                                case "A": entity.DocumentActionIntended = DocumentAction.NoPrintOrEmail; break;
                            }
                            break;
                        case "EventId":
                            if (headerProcessed) continue;

                            if (!string.IsNullOrEmpty(val))
                            {
                                // Ids longer than 13 characters, and blank ids, both fall back to
                                // "1".
                                entity.EventId = val.Length > 13 ? "1" : val;
                            }
                            else
                            {
                                entity.EventId = "1";
                            }
                            break;
                        case "IsYearEndAdjustment":
                            if (string.IsNullOrEmpty(val)) continue;
                            // Only "Y" counts as true. Because DateOccurred can also set this
                            // flag, whichever of the two mappings comes later in the list decides
                            // the value.
                            dateOccuredIs13Period = val == "Y" ? true : false;
                            break;
                        // This case is not limited to the header record, so a DateOccurred column
                        // on line records is applied to the event as well.
                        case "DateOccurred":
                            try
                            {
                                // A leading "*" marks a 13th-period date, which is converted to a
                                // plain date string. An empty value makes Substring throw and ends
                                // in the catch, as does text that DateTime.Parse rejects.
                                if (val.Substring(0, 1) == "*")
                                {
                                    dateOccuredIs13Period = ThirteenPeriodDateChecker.IsDateIs13Period(val);
                                    ThirteenPeriodDateChecker.Get13PeriodDate(val, out string date);

                                    SetProperty(entity, propertyMapping.Property, date);
                                }
                                else
                                {
                                    // The parse only validates the text; the original string, not
                                    // the parsed DateTime, is what gets passed to SetProperty.
                                    System.DateTime.Parse(val);
                                    var date = val;
                                    SetProperty(entity, propertyMapping.Property, date);
                                }
                            }
                            catch
                            {
                                // Blank out the date if wasn't valid
                                val = "";
                                SetProperty(entity, propertyMapping.Property, val);
                            }
                            break;
                        case "ExTaxAmount" :
                            // Do nothing this is a calculated field
                            break;
                        case "IncTaxAmount":
                            // Do nothing this is a calculated field
                            break;
                        case "CurrencyCode" :
                            // Do nothing this is done above via foreign currency
                            break;

                        case "ExchangeRate":
                            // Do nothing this is done above via foreign currency
                            break;
                        default:
                            // Unlisted properties are treated as header properties and set by name
                            // through the base SetProperty. On line records they are ignored.
                            if (!headerProcessed)
                            {
                                SetProperty(entity, propertyMapping.Property, val);
                            }
                            break;
                    }

                }
                // Line records attach their line and tax; the header record fills the event's own
                // account, payee and address instead.
                if (headerProcessed)
                {

                    line.AccountId = allocAcctNo.ToInteger();
                    entity.Lines.Add(line);

                    // When the tax code text yields no number, the line is added without tax.
                    var taxCodeId = taxCodeNo.ToInteger();
                    if (taxCodeId != null)
                    {
                        if (!taxCodeCache.ContainsKey(taxCodeNo))
                        { 
                            taxCodeCache.Add(taxCodeNo, taxCodeService.GetItemById(taxCodeId.Value));
                        }
                        if (taxCodeCache[taxCodeNo] != null)
                        {
                            var index = entity.Lines.IndexOf(line);
                            // SetTax is applied by index on the whole event, and the returned
                            // event's line at that index is taken as the updated line.
                            line = (ICashPaymentEventLine)writeService.SetTax(entity, index, taxCodeCache[taxCodeNo]).Lines[index];
                            if(line.TaxTransaction!=null)
                            {
                                // The imported tax figure overrides the calculated component
                                // unless both the imported amount and the code's rate are zero.
                                // For example, a 10% code with no tax column sets the component to
                                // 0.
                                if ((effectiveTaxAmount == 0 && taxCodeCache[taxCodeNo].Rate.CompareTo(0d) != 0) || effectiveTaxAmount != 0)
                                {
                                    if (line.TaxTransaction.Component!=null)
                                    {
                                        // Only the component whose TaxCodeId matches the imported
                                        // code is overwritten. With a foreign currency, the local
                                        // amount is derived as for Amount.
                                        var taxComponent = line.TaxTransaction.Component.FirstOrDefault(x => x.TaxCodeId == taxCodeId);
                                        if (taxComponent != null)
                                        {
                                            if (entity.ForeignCurrencyId.HasValue)
                                            {
                                                taxComponent.AmountForeign = effectiveTaxAmount;
                                                taxComponent.Amount.Value = RoundingUtility.RoundLocalCurrency(effectiveTaxAmount / entity.CurrencyExchangeRate.GetValueOrDefault(1));
                                            }
                                            else
                                            {
                                                taxComponent.Amount.Value = effectiveTaxAmount;
                                            }
                                        }
                                    }
                                }
                            }
                            // Copies the tax transaction onto the entity's own line, so the result
                            // holds whether or not SetTax returned the same event instance.
                            entity.Lines[index].TaxTransaction = line.TaxTransaction;
                        }
                    }
                } 
                else
                {
                    entity.AccountId = acctNo.ToInteger();
                    entity.CardId = payeeNo;
                    // Each address part is preceded by a newline, and Trim removes the outer
                    // whitespace. For example, "A", "", "C", "" becomes "A", a blank line, then
                    // "C". The result is then cut to 255 characters.
                    entity.Address = $"{System.Environment.NewLine}{payeeAddress1}{System.Environment.NewLine}{payeeAddress2}{System.Environment.NewLine}{payeeAddress3}{System.Environment.NewLine}{payeeAddress4}".Trim();
                    entity.Address = entity.Address.Length > 255 ? entity.Address.Remove(255) : entity.Address;
                    ((ISAPICashPaymentEvent)(object)entity).DateOccurredIs13Period = dateOccuredIs13Period;   
                } 
            // Set after the first record, so every later record is treated as a line.
            headerProcessed = true;
            }
            // With no memo in any record, the fixed default text is used.
            entity.Memo = (string.IsNullOrEmpty(memo)) ? "Imported Spend Money" : memo;
            memo = "";
            return entity;
        }

        protected ICurrency GetCurrencyByCode(string code)
        {
            // Blank or whitespace codes return null without a service call or a cache entry.
            if (string.IsNullOrWhiteSpace(code)) {
                return null;
            }

            if (!_currencyCache.ContainsKey(code))
            {
                _currencyCache.Add(code, _companyFile.Application.CreateService<ICurrencyService>(_companyFile).GetCurrencyByCode(code));
            }
            return _currencyCache[code];
        }
        #endregion
    }
}
