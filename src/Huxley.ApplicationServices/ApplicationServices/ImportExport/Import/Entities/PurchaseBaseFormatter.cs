/*
 * Builds purchase events, purchase orders and purchase quotes from multi-record import data, where
 * each record adds one financial line and only the first record supplies header fields. Each
 * SetEntity overload clears a per-call buffer of raw column values, adds a line per record and
 * routes every mapped column either through its own switch or through SetPropertyValue. It then
 * calls the matching ProcessLine, which sets the line amount and line tax and, on record 0 only,
 * fills the date, address, freight line and any payment. CalculateTaxAmount spreads the file's tax
 * totals over a line's tax components in proportion to their rates. Card and currency lookups are
 * cached for the formatter's whole lifetime, while the value buffer must be filled by SetEntity
 * before ProcessLine, SetCreditTerms or GetJournalMemo read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting.Models;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Subclasses can change how lines are created, how single columns and records are handled, and
    /// whether freight is added, through the virtual members.
    /// </summary>
    public class PurchaseBaseFormatter : MultilineImportFormatter<IPurchaseEvent>
    {
        /// <summary>
        /// Used to create every service this class calls (purchase, tax, card, currency, pay bill)
        /// and to read default account settings.
        /// </summary>
        protected ISAPICompanyFile _companyFile;

        /// <summary>
        /// Map from tax code id to tax code, filled on the first read of TaxCodes and never reset
        /// afterwards.
        /// </summary>
        private IDictionary<int, ITaxCode> _taxCodeCache;

        /// <summary>
        /// On the first read this takes the item map from Cache, or loads every tax code through
        /// the tax code service when Cache is null; later reads return the same map, so tax codes
        /// added after the first read are not seen. ToDictionary would throw if the service
        /// returned two codes with the same id.
        /// </summary>
        private IDictionary<int, ITaxCode> TaxCodes
        {
            get
            {
                if (_taxCodeCache == null)
                {
                    if (Cache == null)
                    {
                        _taxCodeCache = _companyFile.Application.CreateService<ITaxCodeService>(_companyFile).GetAllItems().ToDictionary(x => x.Id, x => x);
                    }
                    else
                    {
                        _taxCodeCache = Cache.GetItemMap<ITaxCode>();
                    }
                }

                return _taxCodeCache;
            }
        }

        /// <summary>
        /// Chooses the amount column read by GetAmountBySubType: time-billing purchases read
        /// "Total", every other subtype reads "Amount".
        /// </summary>
        public ImportExportSubTypes SubType { get; set; }

        /// <summary>
        /// Raw values keyed by mapped property name, one entry appended per record, so entry n
        /// comes from record n. If two mappings name the same property, each record appends two
        /// entries and the positions stop matching record indexes.
        /// </summary>
        protected Dictionary<string, List<string>> _propertyValueBuffer = new Dictionary<string, List<string>>();

        /// <summary>
        /// Cards by id, kept across SetEntity calls and never cleared; a null returned by the card
        /// service is cached as well.
        /// </summary>
        private readonly Dictionary<int, ICard> _cardCache = new Dictionary<int, ICard>();

        /// <summary>
        /// Currencies by code, kept across calls; the default string comparer makes lookups
        /// case-sensitive, so "aud" and "AUD" are cached separately.
        /// </summary>
        private readonly Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();

        /// <summary>
        /// The company file is kept only for creating services and reading defaults; the data cache
        /// is handed to the base class.
        /// </summary>
        public PurchaseBaseFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(dataCache)
        {
            _companyFile = companyFile;
        }

        /// <summary>
        /// Fills a purchase event from its records: every record adds a new line, each mapping
        /// stores its value in the buffer and then applies it, memo and credit terms are set after
        /// the first record's columns, and ProcessLine finishes each line. The payment comes back
        /// non-null only when ProcessLine creates one for a positive AmountPaid.
        /// </summary>
        public virtual IPurchaseEvent SetEntity(IPurchaseEvent entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, out IPayBillEvent payment)
        {
            // Assigned first so the out parameter is set even when data holds no records, in which
            // case the entity is returned unchanged.
            payment = null;
            // Without the clear, index 0 of each list would still point at the previous entity's
            // first record.
            _propertyValueBuffer.Clear();
            IPurchaseEventService purchaseService = _companyFile.Application.CreateService<IPurchaseEventService>(_companyFile);
            var taxService = _companyFile.Application.CreateService<IPurchaseEventServiceLocalTax>(_companyFile);

            var lineIndex = 0;
            var headerProcessed = false;

            foreach (var record in data)
            {
                // The line is added before its columns are applied, so ProcessLine can find its
                // position in entity.Lines with IndexOf.
                var line = GetNewEventLine(purchaseService);
                entity.Lines.Add(line);

                foreach (var propertyMapping in mappings)
                {
                    var value = record.Fields[propertyMapping.ColumnNumber];
                    // Every mapped value is buffered, including empty ones, which keeps buffer
                    // positions equal to record indexes.
                    StorePropertyValueInBuffer(propertyMapping.Property, value);

                    switch (propertyMapping.Property)
                    {
                        // Only the first record counts here, and the text itself is not parsed:
                        // any non-empty value sets the tax-inclusive flag to true.
                        case "Inclusive":
                            if (headerProcessed || String.IsNullOrEmpty(value))
                            {
                                break;
                            }

                            // The add-or-replace branches mean a flag already present on the
                            // entity is overwritten rather than causing a duplicate-key exception.
                            if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                            {
                                entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                            }
                            else
                            {
                                entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                            }

                            break;
                        case "InvoiceType":
                            if (headerProcessed || String.IsNullOrEmpty(value))
                            {
                                break;
                            }

                            // Only the first record's non-empty value is stored, as a numeric
                            // Layout property.
                            SetPropertyLayout(entity.Properties, value);

                            break;
                        default:
                            // SetPropertyValue returns the entity it worked on, and that result
                            // replaces the local reference.
                            entity = SetPropertyValue(propertyMapping.Property, entity, line, value, headerProcessed);
                            break;
                    }
                }

                // Runs once, after all of the first record's columns are applied, because the memo
                // and credit terms read index 0 of the buffer and need CardId already set from
                // that record.
                if (!headerProcessed)
                {
                    // Uses the JournalMemo column when it is not blank, otherwise "Imported "
                    // followed by the supplier's name.
                    entity.SetPropertyValue("Memo", GetJournalMemo(GetPropertyValueFromBuffer("JournalMemo", 0, ""), entity.CardId));
                    SetCreditTerms(entity, entity.CardId);
                }

                // The record index doubles as the buffer index for per-line columns such as the
                // amount and the tax code.
                entity = ProcessLine(purchaseService, taxService, entity, line, lineIndex, ref payment);

                lineIndex++;
                // From here on, header-gated columns are skipped and only line columns are
                // applied.
                headerProcessed = true;
            }

            return entity;
        }

        /// <summary>
        /// Stores the layout under "Layout" as an integer, replacing any existing value.
        /// </summary>
        private void SetPropertyLayout(IDictionary<string, PropertyObject> properties, string layout)
        {
            InvoiceLayoutType type;
            // The TryParse result is ignored: on failure type stays default (value 0) and is still
            // stored, and a numeric string such as "7" parses even when no member has that value;
            // name matching is case-sensitive.
            Enum.TryParse(layout, out type);
            if (!properties.ContainsKey("Layout"))
            {
                properties.Add("Layout", new PropertyObject((int)type));
            }
            else
            {
                properties["Layout"] = new PropertyObject((int)type);
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need the receive item, which is discarded.
        /// </summary>
        public virtual IPurchaseOrder SetEntity(IPurchaseOrder entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, 
            out IPayBillEvent payment)
        {
            IReceiveItemEvent rcvItem;
            return SetEntity(entity, data, mappings, mode, out rcvItem, out payment);
        }

        /// <summary>
        /// Same record loop as the purchase event overload, but with purchase order services and
        /// lines; receiveItem stays null unless an overriding ProcessLine assigns it.
        /// </summary>
        public virtual IPurchaseOrder SetEntity(IPurchaseOrder entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, out IReceiveItemEvent receiveItem, out IPayBillEvent payment)
        {
            payment = null;
            receiveItem = null;
            _propertyValueBuffer.Clear();
            var purchaseOrderService = _companyFile.Application.CreateService<IPurchaseOrderService>(_companyFile);
            var taxService = _companyFile.Application.CreateService<IPurchaseOrderServiceLocalTax>(_companyFile);

            var lineIndex = 0;
            var headerProcessed = false;

            foreach (var record in data)
            {
                var line = GetNewOrderLine(purchaseOrderService);
                entity.Lines.Add(line);

                foreach (var propertyMapping in mappings)
                {
                    var value = record.Fields[propertyMapping.ColumnNumber];
                    StorePropertyValueInBuffer(propertyMapping.Property, value);

                    switch (propertyMapping.Property)
                    {
                        case "Inclusive":
                            if (headerProcessed || String.IsNullOrEmpty(value))
                            {
                                break;
                            }

                            if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                            {
                                entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                            }
                            else
                            {
                                entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                            }

                            break;
                        case "InvoiceType":
                            if (headerProcessed || String.IsNullOrEmpty(value))
                            {
                                break;
                            }

                            SetPropertyLayout(entity.Properties, value);

                            break;
                        default:
                            entity = SetPropertyValue(propertyMapping.Property, entity, line, value, headerProcessed);
                            break;
                    }
                }

                if (!headerProcessed)
                {
                    entity.SetPropertyValue("Memo", GetJournalMemo(GetPropertyValueFromBuffer("JournalMemo", 0, ""), entity.CardId));
                    SetCreditTerms(entity, entity.CardId);
                }

                entity = ProcessLine(purchaseOrderService, taxService, entity, line, lineIndex, ref receiveItem, ref payment);
                lineIndex++;
                headerProcessed = true;
            }

            return entity;
        }

        /// <summary>
        /// Same record loop as the other overloads, for quotes; no payment or receive item is
        /// produced.
        /// </summary>
        public virtual IPurchaseQuote SetEntity(IPurchaseQuote entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode)
        {
            _propertyValueBuffer.Clear();
            var purchaseQuoteService = _companyFile.Application.CreateService<IPurchaseQuoteService>(_companyFile);
            var taxService = _companyFile.Application.CreateService<IPurchaseQuoteServiceLocalTax>(_companyFile);

            var lineIndex = 0;
            var headerProcessed = false;

            foreach (var record in data)
            {
                var line = GetNewQuoteLine(purchaseQuoteService);
                entity.Lines.Add(line);

                foreach (var propertyMapping in mappings)
                {
                    var value = record.Fields[propertyMapping.ColumnNumber];
                    StorePropertyValueInBuffer(propertyMapping.Property, value);

                    switch (propertyMapping.Property)
                    {
                        case "Inclusive":
                            if (headerProcessed || String.IsNullOrEmpty(value))
                            {
                                break;
                            }

                            if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                            {
                                entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                            }
                            else
                            {
                                entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                            }

                            break;
                        case "InvoiceType":
                            if (headerProcessed || String.IsNullOrEmpty(value))
                            {
                                break;
                            }

                            SetPropertyLayout(entity.Properties, value);

                            break;
                        default:
                            entity = SetPropertyValue(propertyMapping.Property, entity, line, value, headerProcessed);
                            break;
                    }
                }

                if (!headerProcessed)
                {
                    entity.SetPropertyValue("Memo", GetJournalMemo(GetPropertyValueFromBuffer("JournalMemo", 0, ""), entity.CardId));
                    SetCreditTerms(entity, entity.CardId);
                }

                entity = ProcessLine(purchaseQuoteService, taxService, entity, line, lineIndex);
                lineIndex++;
                headerProcessed = true;
            }

            return entity;
        }

        /// <summary>
        /// Sets the four CreditTerms values by property path, taking them from the Terms columns of
        /// the first record when TermsPaymentDue is not blank, otherwise from the supplier card. If
        /// there is no supplier card or it has no buying credit terms, the entity's terms are left
        /// as they were.
        /// </summary>
        protected void SetCreditTerms(object entity, int? cardId)
        {
            TermsPaymentType paymentType = TermsPaymentType.NetAccountAmount;
            int discountDays;
            int numberOfDayForBalanceDue;
            double discountForEarlyPayment;

            var paymentDue = GetPropertyValueFromBuffer("TermsPaymentDue", 0, "");
            if (String.IsNullOrWhiteSpace(paymentDue))
            {
                var card = GetCardById(cardId) as ISupplier;
                if (card == null || card.BuyingDetails == null || card.BuyingDetails.CreditTerms == null)
                {
                    return;
                }

                var term = card.BuyingDetails.CreditTerms;
                // An unset payment type on the supplier's terms becomes the enum's zero value.
                paymentType = term.PaymentType.GetValueOrDefault();
                discountDays = term.NumberOfDaysForDiscount;
                numberOfDayForBalanceDue = term.NumberOfDaysForBalanceDue;
                discountForEarlyPayment = term.DiscountForEarlyPayment;
            }
            else
            {
                // The number is cast straight to TermsPaymentType, so a value with no matching
                // member is stored as is; the other terms default to 0 when blank.
                paymentType = (TermsPaymentType)paymentDue.ToInteger();
                discountDays = GetPropertyValueFromBuffer("TermsDiscountDays", 0, "").ToInteger(0);
                numberOfDayForBalanceDue = GetPropertyValueFromBuffer("TermsBalanceDueDays", 0, "").ToInteger(0);
                discountForEarlyPayment = GetPropertyValueFromBuffer("TermsPercentDiscount", 0, "").ToDouble();
            }

            entity.SetPropertyValue("CreditTerms.PaymentType", paymentType);
            entity.SetPropertyValue("CreditTerms.NumberOfDaysForDiscount", discountDays);
            entity.SetPropertyValue("CreditTerms.NumberOfDaysForBalanceDue", numberOfDayForBalanceDue);
            entity.SetPropertyValue("CreditTerms.DiscountForEarlyPayment", discountForEarlyPayment);
        }

        /// <summary>
        /// These three hooks let subclasses supply a different kind of new line; the base versions
        /// ask the service for a new line.
        /// </summary>
        protected virtual IPurchaseEventFinancialLine GetNewEventLine(IPurchaseEventService service)
        {
            return service.GetNewLine();
        }

        protected virtual IPurchaseOrderFinancialLine GetNewOrderLine(IPurchaseOrderService service)
        {
            return service.GetNewLine();
        }

        protected virtual IPurchaseQuoteFinancialLine GetNewQuoteLine(IPurchaseQuoteService service)
        {
            return service.GetNewLine();
        }

        /// <summary>
        /// The base returns true, so record 0 always gets a freight line, even with a zero freight
        /// amount.
        /// </summary>
        protected virtual bool ShouldCreateFreightLine()
        {
            return true;
        }

        /// <summary>
        /// Applies one column value: header columns are applied only from the first record and only
        /// when non-empty, while Description, Job and AccountNo are set on every record's line. Any
        /// property name not listed is ignored here, though its value is still in the buffer.
        /// </summary>
        protected virtual T SetPropertyValue<T>(string propertyName, T entity, object line, string value, bool headerProcessed)
        {
            switch (propertyName)
            {
                // All four column names feed CardId as a number, so on the first record the last
                // of them in mapping order with a non-empty value decides the card.
                case "Name":
                case "Name2":
                case "CardID":
                case "RecordID":
                    if (headerProcessed || String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    entity.SetPropertyValue("CardId", value.ToInteger());
                    break;
                case "SupplierInvoiceNo":
                    if (headerProcessed || String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    entity.SetPropertyValue("ReferenceForCard", value);
                    break;
                case "ShipVia":
                    if (headerProcessed || String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    entity.SetPropertyValue("ShippingMethodId", value.ToInteger());
                    break;
                case "ShippingDate":
                    if (headerProcessed || String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    // ShippingDate is written to PromisedDate.
                    entity.SetPropertyValue("PromisedDate", value.ToDateTime());
                    break;
                case "Description":
                    if (String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    line.SetPropertyValue("Description", value);
                    break;
                case "Job":
                    if (String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    line.SetPropertyValue("JobId", value.ToInteger());
                    break;
                case "AccountNo":
                    if (String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    line.SetPropertyValue("AccountId", value.ToInteger());
                    break;
                case "Comment":
                    if (headerProcessed || String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    entity.SetPropertyValue("Comment", value);
                    break;
                case "Category":
                    if (headerProcessed || String.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    entity.SetPropertyValue("CategoryId", value.ToInteger());
                    break;
                case "CurrencyCode":
                    // Not limited to the first record: an empty code gives null and is skipped, so
                    // the last record with a known code sets the entity's currency.
                    var currency = GetCurrencyByCode(value);
                    if (currency == null)
                    {
                        break;
                    }

                    entity.SetPropertyValue("ForeignCurrencyId", currency.Id);
                    entity.SetPropertyValue("ForeignCurrencyCode", currency.Code);

                    break;
                case "ExchangeRate":
                    // Also applied on every record; a later non-empty rate overwrites an earlier
                    // one.
                    if (!String.IsNullOrEmpty(value))
                    {
                        entity.SetPropertyValue("CurrencyExchangeRate", value.ToDecimal());
                    }
                    break;
                // These columns are only buffered here; ProcessLine and SetCreditTerms read them
                // later by record index.
                case "EffectiveTaxAmount":
                case "ImportDutyAmount":
                case "FreightGSTAmount":
                case "FreightAmount":
                case "IncTaxFreightAmount":
                case "FreightNonGSTAmount":
                case "TermsBalanceDueDays":
                case "EffectiveFreightTaxAmount":
                case "FreightImportDutyAmount":
                case "AmountPaid":
                case "TermsPaymentDue":
                case "TermsPercentDiscount":
                    break;
            }

            return entity;
        }

        /// <summary>
        /// Returns null when the amount column is unmapped or the record has no entry, and
        /// ProcessLine then leaves the line amount untouched.
        /// </summary>
        public string GetAmountBySubType(int recordIndex)
        {
            string value = "";
            if (this.SubType == ImportExportSubTypes.PurchasesTimeBilling)
            {
                value = GetPropertyValueFromBuffer("Total", recordIndex, null);
            }
            else
            {
                value = GetPropertyValueFromBuffer("Amount", recordIndex, null);
            }

            return value;
        }

        /// <summary>
        /// Sets one purchase event line's amount and tax and, for record 0 only, the header date,
        /// account, number and address, an optional pay bill, and a freight line. The entity's
        /// currency is already set at this point because every mapped column of the record was
        /// applied first.
        /// </summary>
        protected virtual IPurchaseEvent ProcessLine(IPurchaseEventService purchaseService, ITaxLocalOnlyService<IPurchaseEvent> taxService, IPurchaseEvent entity,
            IPurchaseEventFinancialLine line, int recordIndex, ref IPayBillEvent payment)
        {
            var value = GetAmountBySubType(recordIndex);
            if (value != null)
            {
                var amount = value.ToDecimal();
                // For a foreign purchase the file amount is taken as foreign currency and the
                // local amount is derived from it: 110 at rate 1.1 gives 100 after
                // RoundLocalCurrency; a missing rate counts as 1.
                if (entity.IsForeignPurchase)
                {
                    line.SetPropertyValue("AmountForeign", amount);
                    line.SetPropertyValue("Amount.Value", (amount / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency());
                }
                else
                {
                    line.SetPropertyValue("Amount.Value", amount);
                }
            }

            // Header-level work happens once, on the first record, after its columns and credit
            // terms are applied.
            if (recordIndex == 0)
            {
                var cardService = _companyFile.Application.CreateService<ICardService>(_companyFile);

                // Falls back to today when DateInvoices is missing or ToDateTime yields null.
                entity.DateOccurred = GetPropertyValueFromBuffer("DateInvoices", recordIndex, "").ToDateTime() ?? DateUtility.TodayForServices();
                entity.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.BoughtInventoryService);
                entity.EventId = GetPropertyValueFromBuffer("PoNumber", recordIndex, "").Trim();
                // Non-empty address lines are joined with CRLF and repeats dropped: "1 High St",
                // "", "Town", "Town" gives "1 High St\r\nTown".
                entity.Address = string.Join("\r\n", new[] { "AddrLine1", "AddrLine2", "AddrLine3", "AddrLine4" }.Select(x => GetPropertyValueFromBuffer(x, 0, "")).Where(x => !string.IsNullOrEmpty(x)).Distinct());

                // The default "0" means an unmapped AmountPaid creates no payment; zero and
                // negative amounts are ignored as well.
                var amountPaid = GetPropertyValueFromBuffer("AmountPaid", 0, "0").ToDecimal(0);
                if (amountPaid > 0)
                {
                    //Populate Pay Bill fields
                    var payService = _companyFile.Application.CreateService<IPayBillEventService>(_companyFile);
                    // The payment copies the purchase's currency details so its single line is in
                    // the same currency, converted to local the same way as the purchase lines.
                    payment = payService.GetNewItem();
                    var payLine = payService.GetNewEventLine();
                    if (entity.IsForeignPurchase)
                    {
                        payment.ForeignCurrencyId = entity.ForeignCurrencyId;
                        payment.ForeignCurrencyCode = entity.ForeignCurrencyCode;
                        payment.CurrencyExchangeRate = entity.CurrencyExchangeRate;
                        payLine.AmountForeign = amountPaid;
                        payLine.Amount.Value = (amountPaid / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();
                    }
                    else
                    {
                        payLine.Amount.Value = amountPaid;
                    }

                    payLine.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.BoughtInventoryService);
                    payment.Lines.Add(payLine);
                    payment.DateOccurred = entity.DateOccurred;
                    payment.CardId = entity.CardId;
                    payment.CategoryId = entity.CategoryId;
                    // The payment is drawn on the default bank account; with no bank default its
                    // number is left empty.
                    payment.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.Bank);
                    // The memo reads "Name ,Name2 for EventId" for an individual and "CompanyName
                    // for EventId" otherwise, e.g. "X ,Y for PO7"; the card is fetched from the
                    // card service for each use instead of through _cardCache.
                    payment.Memo = entity.CardId == null ? String.Empty : String.Format("{0} for {1}", cardService.GetItemById(entity.CardId.Value).IsIndividual ? cardService.GetItemById(entity.CardId.Value).Name + " ," + cardService.GetItemById(entity.CardId.Value).Name2 : cardService.GetItemById(entity.CardId.Value).CompanyName, entity.EventId);
                    payment.EventId = payment.AccountId.HasValue ? payService.GetNextEventId(payment.AccountId.Value) : String.Empty;
                }

                //Populate Freight
                if (ShouldCreateFreightLine())
                {
                    // A non-zero freight amount with no default freight account throws and aborts
                    // the whole SetEntity call; a zero amount is allowed and leaves the freight
                    // line's AccountId null.
                    var freightAmount = GetPropertyValueFromBuffer("FreightAmount", 0, "").ToDecimal(0);
                    var freightAccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.FreightChargedToYou).AccountId;
                    if (freightAmount != 0 && !freightAccountId.HasValue)
                    {
                        throw new InvalidOperationException("Please specify an account for freight charges!");
                    }

                    // The freight line is appended right after the first record's line, so every
                    // later record's line follows it.
                    var freight = purchaseService.GetNewFreightLine();
                    entity.Lines.Add(freight);
                    freight.AccountId = freightAccountId;
                    if (entity.IsForeignPurchase)
                    {
                        freight.AmountForeign = freightAmount;
                        freight.Amount.Value = (freightAmount / entity.CurrencyExchangeRate.GetValueOrDefault(1))
                            .RoundLocalCurrency();
                    }
                    else
                    {
                        freight.Amount.Value = freightAmount;
                    }
                    
                    //set GST code
                    var freightTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("FreightTaxCode", 0, "").ToInteger(0));
                    // A missing or zero FreightTaxCode skips tax for freight when IsNew holds for
                    // that id.
                    if (freightTaxCode != null)
                    {
                        var freightLineIndex = entity.Lines.IndexOf(freight);
                        var freightLine = taxService.SetTaxLocally(entity, freightLineIndex, freightTaxCode, TaxCodes);
                        // The tax service returns an entity whose line at that index carries the
                        // tax; only that line is copied back, which replaces the object in the
                        // list, so later code reads the line through entity.Lines rather than
                        // through freight.
                        entity.Lines[freightLineIndex] = freightLine.Lines[freightLineIndex];

                        // With zero freight the components keep what SetTaxLocally computed;
                        // recordIndex is 0 here, so the freight tax columns come from the first
                        // record.
                        if (freightAmount != 0)
                        {
                            // calculate GST/Non-GST amounts and set to the tax transaction component
                            CalculateTaxAmount(
                                GetPropertyValueFromBuffer("EffectiveFreightTaxAmount", recordIndex, "").ToDecimal(0), 
                                GetPropertyValueFromBuffer("FreightGSTAmount", recordIndex, "").ToDecimal(0),
                                GetPropertyValueFromBuffer("FreightNonGSTAmount", recordIndex, "").ToDecimal(0),
                                GetPropertyValueFromBuffer("FreightImportDutyAmount", recordIndex, "").ToDecimal(0), 
                                (entity.Lines[freightLineIndex] as IPurchaseEventFinancialLine).TaxTransaction.Component, entity);
                        }
                    }
                }
            }

            // Runs for every record, including the first, using that record's own TaxCode column.
            var taxCode = GetTaxCodeById(GetPropertyValueFromBuffer("TaxCode", recordIndex, "").ToInteger(0));
            if (taxCode != null)
            {
                var lineIndex = entity.Lines.IndexOf(line);
                var v = taxService.SetTaxLocally(entity, lineIndex, taxCode, TaxCodes);
                // Only the current line is copied back from the tax service's result; the rest of
                // that returned entity is not used.
                entity.Lines[lineIndex] = v.Lines[lineIndex];

                // calculate GST/Non-GST amounts and set to the tax transaction component
                CalculateTaxAmount(
                    GetPropertyValueFromBuffer("EffectiveTaxAmount", recordIndex, "").ToDecimal(0), 
                    GetPropertyValueFromBuffer("GSTAmount", recordIndex, "").ToDecimal(0),
                    GetPropertyValueFromBuffer("NonGSTAmount", recordIndex, "").ToDecimal(0),
                    GetPropertyValueFromBuffer("ImportDutyAmount", recordIndex, "").ToDecimal(0), 
                    (entity.Lines[lineIndex] as IPurchaseEventFinancialLine).TaxTransaction.Component, entity);
            }

            return entity;
        }

        /// <summary>
        /// Works like the purchase event version, except that the entity's AccountId is not set,
        /// the pay line comes from GetNewOrderLine and posts to the PaymentsToSupplierTaxAccount
        /// default, and receiveItem is never assigned.
        /// </summary>
        protected virtual IPurchaseOrder ProcessLine(IPurchaseOrderService purchaseOrderService, ITaxLocalOnlyService<IPurchaseOrder> taxService, IPurchaseOrder entity, 
            IPurchaseOrderFinancialLine line, int recordIndex, ref IReceiveItemEvent receiveItem, ref IPayBillEvent payment)
        {
            var value = GetAmountBySubType(recordIndex);
            if (value != null)
            {
                var amount = value.ToDecimal();
                if (entity.IsForeignPurchase)
                {
                    line.SetPropertyValue("AmountForeign", amount);
                    line.SetPropertyValue("Amount.Value", (amount/entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency());
                }
                else
                {
                    line.SetPropertyValue("Amount.Value", amount);
                }
            }

            if (recordIndex == 0)
            {
                var cardService = _companyFile.Application.CreateService<ICardService>(_companyFile);
                entity.DateOccurred = GetPropertyValueFromBuffer("DateInvoices", recordIndex, "").ToDateTime() ?? DateUtility.TodayForServices();
                entity.EventId = GetPropertyValueFromBuffer("PoNumber", recordIndex, "").Trim();
                entity.Address = string.Join("\r\n", new[] { "AddrLine1", "AddrLine2", "AddrLine3", "AddrLine4" }.Select(x => GetPropertyValueFromBuffer(x, 0, "")).Where(x => !string.IsNullOrEmpty(x)).Distinct());

                var amountPaid = GetPropertyValueFromBuffer("AmountPaid", 0, "0").ToDecimal(0);
                if (amountPaid > 0)
                {
                    //Populate Pay Bill fields
                    var payService = _companyFile.Application.CreateService<IPayBillEventService>(_companyFile);
                    payment = payService.GetNewItem();
                    var payLine = payService.GetNewOrderLine();

                    if (entity.IsForeignPurchase)
                    {
                        payment.ForeignCurrencyId = entity.ForeignCurrencyId;
                        payment.ForeignCurrencyCode = entity.ForeignCurrencyCode;
                        payment.CurrencyExchangeRate = entity.CurrencyExchangeRate;
                        payLine.AmountForeign = amountPaid;
                        payLine.Amount.Value = (amountPaid / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();
                    }
                    else
                    {
                        payLine.Amount.Value = amountPaid;
                    }

                    // Differs from the purchase event payment, whose line posts to the
                    // BoughtInventoryService default.
                    payLine.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.PaymentsToSupplierTaxAccount);
                    payment.Lines.Add(payLine);
                    payment.DateOccurred = entity.DateOccurred;
                    payment.CardId = entity.CardId;
                    payment.CategoryId = entity.CategoryId;

                    payment.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.Bank);
                    payment.Memo = entity.CardId == null ? String.Empty : String.Format("{0} for {1}", cardService.GetItemById(entity.CardId.Value).IsIndividual ? cardService.GetItemById(entity.CardId.Value).Name + " ," + cardService.GetItemById(entity.CardId.Value).Name2 : cardService.GetItemById(entity.CardId.Value).CompanyName, entity.EventId);
                    payment.EventId = payment.AccountId.HasValue ? payService.GetNextEventId(payment.AccountId.Value) : String.Empty;
                }

                //Populate Freight
                if (ShouldCreateFreightLine())
                {
                    var freightAmount = GetPropertyValueFromBuffer("FreightAmount", 0, "").ToDecimal(0);
                    var freightAccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.FreightChargedToYou).AccountId;
                    if (freightAmount != 0 && !freightAccountId.HasValue)
                    {
                        throw new InvalidOperationException("Please specify an account for freight charges!");
                    }

                    var freight = purchaseOrderService.GetNewFreightLine();
                    entity.Lines.Add(freight);
                    freight.AccountId = freightAccountId;
                    if (entity.IsForeignPurchase)
                    {
                        freight.AmountForeign = freightAmount;
                        freight.Amount.Value = (freightAmount / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();
                    }
                    else
                    {
                        freight.Amount.Value = freightAmount;
                    }

                    //set GST code
                    var freightTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("FreightTaxCode", 0, "").ToInteger(0));
                    if (freightTaxCode != null)
                    {
                        var freightLineIndex = entity.Lines.IndexOf(freight);

                        var freightLine = taxService.SetTaxLocally(entity, freightLineIndex, freightTaxCode, TaxCodes);
                        entity.Lines[freightLineIndex] = freightLine.Lines[freightLineIndex];

                        if (freightAmount != 0)
                        {
                            // calculate GST/Non-GST amounts and set to the tax transaction component
                            CalculateTaxAmount(
                                GetPropertyValueFromBuffer("EffectiveFreightTaxAmount", recordIndex, "").ToDecimal(0),
                                GetPropertyValueFromBuffer("FreightGSTAmount", recordIndex, "").ToDecimal(0), 
                                GetPropertyValueFromBuffer("FreightNonGSTAmount", recordIndex, "").ToDecimal(0), 
                                GetPropertyValueFromBuffer("FreightImportDutyAmount", recordIndex, "").ToDecimal(0), 
                                (entity.Lines[freightLineIndex] as IPurchaseOrderFinancialLine).TaxTransaction.Component, entity);
                        }
                    }
                }
            }

            var taxCode = GetTaxCodeById(GetPropertyValueFromBuffer("TaxCode", recordIndex, "").ToInteger(0));
            if (taxCode != null)
            {
                var lineIndex = entity.Lines.IndexOf(line);
                var v = taxService.SetTaxLocally(entity, lineIndex, taxCode, TaxCodes);
                entity.Lines[lineIndex] = v.Lines[lineIndex];

                // calculate GST/Non-GST amounts and set to the tax transaction component
                CalculateTaxAmount(
                    GetPropertyValueFromBuffer("EffectiveTaxAmount", recordIndex, "").ToDecimal(0), 
                    GetPropertyValueFromBuffer("GSTAmount", recordIndex, "").ToDecimal(0),
                    GetPropertyValueFromBuffer("NonGSTAmount", recordIndex, "").ToDecimal(0), 
                    GetPropertyValueFromBuffer("ImportDutyAmount", recordIndex, "").ToDecimal(0),
                    (entity.Lines[lineIndex] as IPurchaseOrderFinancialLine).TaxTransaction.Component, entity);
            }

            return entity;
        }

        /// <summary>
        /// Works like the purchase event version without any payment; quotes still get the header
        /// fields, a freight line on record 0, and per-line tax.
        /// </summary>
        protected virtual IPurchaseQuote ProcessLine(IPurchaseQuoteService quoteService, ITaxLocalOnlyService<IPurchaseQuote> taxService, IPurchaseQuote entity, 
            IPurchaseQuoteFinancialLine line, int recordIndex)
        {
            var value = GetAmountBySubType(recordIndex);
            if (value != null)
            {
                var amount = value.ToDecimal();
                if (entity.IsForeignPurchase)
                {
                    line.SetPropertyValue("AmountForeign", amount);
                    line.SetPropertyValue("Amount.Value",(amount/entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency());
                }
                else
                {
                    line.SetPropertyValue("Amount.Value", amount);
                }
            }

            if (recordIndex == 0)
            {
                entity.DateOccurred = GetPropertyValueFromBuffer("DateInvoices", recordIndex, "").ToDateTime() ?? DateUtility.TodayForServices();
                entity.EventId = GetPropertyValueFromBuffer("PoNumber", recordIndex, "").Trim();
                entity.Address = string.Join("\r\n", new[] { "AddrLine1", "AddrLine2", "AddrLine3", "AddrLine4" }.Select(x => GetPropertyValueFromBuffer(x, 0, "")).Where(x => !string.IsNullOrEmpty(x)).Distinct());

                //Populate Freight
                if (ShouldCreateFreightLine())
                {
                    var freightAmount = GetPropertyValueFromBuffer("FreightAmount", 0, "").ToDecimal(0);
                    var freightAccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.FreightChargedToYou).AccountId;
                    if (freightAmount != 0 && !freightAccountId.HasValue)
                    {
                        throw new InvalidOperationException("Please specify an account for freight charges!");
                    }

                    var freight = quoteService.GetNewFreightLine();
                    entity.Lines.Add(freight);
                    freight.AccountId = freightAccountId;
                    if (entity.IsForeignPurchase)
                    {
                        freight.AmountForeign = freightAmount;
                        freight.Amount.Value = (freightAmount / entity.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();
                    }
                    else
                    {
                        freight.Amount.Value = freightAmount;
                    }

                    //set GST code
                    var freightTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("FreightTaxCode", 0, "").ToInteger(0));
                    // The index is found before the tax code check, but it is used only when a
                    // freight tax code exists.
                    var freightLineIndex = entity.Lines.IndexOf(freight);
                    if (freightTaxCode != null)
                    {
                        var freightLine = taxService.SetTaxLocally(entity, freightLineIndex, freightTaxCode, TaxCodes);
                        entity.Lines[freightLineIndex] = freightLine.Lines[freightLineIndex];

                        if (freightAmount != 0)
                        {
                            // calculate GST/Non-GST amounts and set to the tax transaction component
                            CalculateTaxAmount(
                                GetPropertyValueFromBuffer("EffectiveFreightTaxAmount", recordIndex, "").ToDecimal(0), 
                                GetPropertyValueFromBuffer("FreightGSTAmount", recordIndex, "").ToDecimal(0),
                                GetPropertyValueFromBuffer("FreightNonGSTAmount", recordIndex, "").ToDecimal(0),
                                GetPropertyValueFromBuffer("FreightImportDutyAmount", recordIndex, "").ToDecimal(0), 
                                (entity.Lines[freightLineIndex] as IPurchaseQuoteFinancialLine).TaxTransaction.Component, entity);
                        }
                    }
                }
            }

            var taxCode = GetTaxCodeById(GetPropertyValueFromBuffer("TaxCode", recordIndex, "").ToInteger(0));
            if (taxCode != null)
            {
                var lineIndex = entity.Lines.IndexOf(line);
                var v = taxService.SetTaxLocally(entity, lineIndex, taxCode, TaxCodes);
                entity.Lines[lineIndex] = v.Lines[lineIndex];

                // calculate GST/Non-GST amounts and set to the tax transaction component
                CalculateTaxAmount(
                    GetPropertyValueFromBuffer("EffectiveTaxAmount", recordIndex, "").ToDecimal(0),
                    GetPropertyValueFromBuffer("GSTAmount", recordIndex, "").ToDecimal(0),
                    GetPropertyValueFromBuffer("NonGSTAmount", recordIndex, "").ToDecimal(0), 
                    GetPropertyValueFromBuffer("ImportDutyAmount", recordIndex, "").ToDecimal(0),
                    (entity.Lines[lineIndex] as IPurchaseQuoteFinancialLine).TaxTransaction.Component, entity);
            }

            return entity;
        }

        /// <summary>
        /// Appends rather than replaces, so each property's list grows by one entry per mapping per
        /// record.
        /// </summary>
        private void StorePropertyValueInBuffer(string propertyName, string value)
        {
            if (!_propertyValueBuffer.ContainsKey(propertyName))
            {
                _propertyValueBuffer.Add(propertyName, new List<string>());
            }

            _propertyValueBuffer[propertyName].Add(value);
        }

        /// <summary>
        /// Returns defaultValue when the property was never buffered, its list is null, or it holds
        /// no entry at recordIndex; negative indexes read entry 0. For example, an unmapped
        /// "AmountPaid" with default "0" returns "0".
        /// </summary>
        protected string GetPropertyValueFromBuffer(string propertyName, int recordIndex = 0, string defaultValue = "")
        {
            if (!_propertyValueBuffer.ContainsKey(propertyName))
            {
                return defaultValue;
            }

            if (recordIndex < 0)
            {
                recordIndex = 0;
            }

            if (_propertyValueBuffer[propertyName] == null || _propertyValueBuffer[propertyName].Count <= recordIndex)
            {
                return defaultValue;
            }

            return _propertyValueBuffer[propertyName][recordIndex];
        }

        /// <summary>
        /// Blank or whitespace-only text falls back to "Imported " plus the supplier name:
        /// "Imported C" for a company, "Imported X, Y" for an individual, and just "Imported " when
        /// the card is missing or not a supplier.
        /// </summary>
        protected string GetJournalMemo(string value, int? cardId)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            var jnlSource = "Imported ";
            var card = GetCardById(cardId) as ISupplier;
            if (card != null)
            {
                jnlSource += card.IsIndividual ? String.Format("{0}, {1}", card.Name, card.Name2) : card.CompanyName;
            }
            return jnlSource;
        }

        /// <summary>
        /// The letters P, E, B and A map directly to actions; anything else uses the supplier's
        /// PurchaseDelivery when its purchase layout is set and is not EmailDetails, and otherwise
        /// falls back to PickPack.
        /// </summary>
        protected DocumentAction GetDocumentAction(string value, int? cardId)
        {
            switch (value)
            {
                case "P":
                    return DocumentAction.PickPack;
                case "E":
                    return DocumentAction.Email;
                case "B":
                    return DocumentAction.Split;
                case "A":
                    return DocumentAction.Print;
                default:
                    if (cardId.HasValue)
                    {
                        var card = GetCardById(cardId) as ISupplier;
                        if (card != null && card.BuyingDetails != null && card.BuyingDetails.PurchaseLayout != PurchaseLayoutType.NotSet && card.BuyingDetails.PurchaseLayout != PurchaseLayoutType.EmailDetails)
                        {
                            return card.BuyingDetails.PurchaseDelivery;
                        }
                    }
                    return DocumentAction.PickPack;
            }
        }

        /// <summary>
        /// Returns null without a lookup for a missing id or one for which IsNew holds; other ids
        /// are fetched once and then served from _cardCache.
        /// </summary>
        protected ICard GetCardById(int? id)
        {
            if (!id.HasValue || id.IsNew())
            {
                return null;
            }

            if (!_cardCache.ContainsKey(id.Value))
            {
                _cardCache.Add(id.Value, _companyFile.Application.CreateService<ICardService>(_companyFile).GetItemById(id.Value));
            }

            return _cardCache[id.Value];
        }

        /// <summary>
        /// Null or empty codes return null without calling the service; other codes are looked up
        /// once per formatter.
        /// </summary>
        protected ICurrency GetCurrencyByCode(string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                return null;
            }

            if (!_currencyCache.ContainsKey(code))
            {
                _currencyCache.Add(code, _companyFile.Application.CreateService<ICurrencyService>(_companyFile).GetCurrencyByCode(code));
            }

            return _currencyCache[code];
        }

        /// <summary>
        /// Ids for which IsNew holds give null; other ids go straight to the TaxCodes indexer,
        /// which for the map built with ToDictionary throws KeyNotFoundException when the id is
        /// unknown.
        /// </summary>
        protected ITaxCode GetTaxCodeById(int id)
        {
            if (id.IsNew())
            {
                return null;
            }

            return TaxCodes[id];
        }

        /// <summary>
        /// A combo code with children yields its child codes, each resolved by id; any other code,
        /// or a null one, yields a one-item sequence holding that code. The Select is lazy and
        /// resolves the children again on every enumeration.
        /// </summary>
        private IEnumerable<ITaxCode> GetChildTaxCodes(int taxCodeId)
        {
            var taxCode = GetTaxCodeById(taxCodeId);

            if (taxCode == null || taxCode.CodeType != TaxCodeType.Combo || taxCode.Children == null || taxCode.Children.Count == 0)
            {
                return new[] { taxCode };
            }

            return taxCode.Children.Select(GetTaxCodeById);
        }

        /// <summary>
        /// External Entity File do not have separate column for each tax amount, but only 2 fields for GST & Non-GST. 
        /// This method will process these amount in memory. It will calculate proper GST, Non-GST & Import Duty amounts 
        /// that tax code has to the tax transaction component to be save to the database of Online to pass validation.
        /// </summary>
        /// <param name="effectiveTaxAmount">EffectiveTaxAmount field</param>
        /// <param name="gstAmount">GSTAmount field</param>
        /// <param name="nonGstAmount">NonGSTAmount field</param>
        /// <param name="taxTranxComponents">TaxTransaction of each financial line</param>
        private void CalculateTaxAmount(decimal effectiveTaxAmount, decimal gstAmount, decimal nonGstAmount, 
            decimal importDutyAmount, IEnumerable<ITaxTransactionComponent> taxTranxComponents, IForeignCurrencyDetails foreignCurrencyDetails)
        {
            // The amount given is in foreign currency whenever ForeignCurrencyId has a value, and
            // the local amount is derived by dividing by the rate (1 when missing), the same way
            // line amounts are converted.
            Action<ITaxTransactionComponent, decimal> calAndSetAmount = (component, amount) =>
            {
                if (foreignCurrencyDetails.ForeignCurrencyId.HasValue)
                {
                    component.AmountForeign = amount;
                    component.Amount.Value = (amount / foreignCurrencyDetails.CurrencyExchangeRate.GetValueOrDefault(1)).RoundLocalCurrency();
                }
                else
                {
                    component.Amount.Value = amount;
                }
            };

            // Materialised once because the components are enumerated several times below.
            var components = taxTranxComponents.ToList();

            // If EffectiveTaxAmount has value, just apportion the amount to all tax component of financial line
            if (effectiveTaxAmount != 0)
            {
                // Calculate total Rate of components of financial line
                decimal totalRateOfFinancialLine = (decimal)components.Sum(x => x.Rate);

                // Calculate amount based on rate. Then set the calculated amount to transaction component object
                foreach (var av in components.Select(x => new { Component = x, Rate = GetTaxCodeById(x.TaxCodeId).CodeType == TaxCodeType.BalanceDue || GetTaxCodeById(x.TaxCodeId).CodeType == TaxCodeType.Withheld ? (decimal)GetTaxCodeById(x.TaxCodeId).Rate * -1 : (decimal)GetTaxCodeById(x.TaxCodeId).Rate }))
                {
                    // When EffectiveTaxAmount is non-zero it alone is shared out by rate and the
                    // other columns are ignored: rates 10 and 5 with 30 give 20 and 10. BalanceDue
                    // and Withheld codes take a negated share, and a zero rate total makes the
                    // decimal division throw DivideByZeroException.
                    calAndSetAmount(av.Component, av.Rate / totalRateOfFinancialLine * effectiveTaxAmount);
                }
                // Returning here keeps the GST, Non-GST and Import Duty columns from overwriting
                // the amounts just set.
                return;
            }

            // Calculate GST amount
            if (gstAmount != 0)
            {
                // Calculate total Rate of GST-component of financial line
                decimal totalRateOfGstComponent = (decimal)components.Where(x => PurchasesImportService.HasGstTaxComponent(GetChildTaxCodes(x.TaxCodeId))).Sum(x => x.Rate);

                // Calculate amount based on rate. Then set the calculated amount to transaction component object
                foreach (var av in components.Where(x => PurchasesImportService.HasGstTaxComponent(GetChildTaxCodes(x.TaxCodeId))).Select(x => new { Component = x, Rate = (decimal)GetTaxCodeById(x.TaxCodeId).Rate }))
                {
                    // Only components whose code, or whose combo children, have a GST part share
                    // the GST amount, by rate: a single such component receives the whole
                    // GSTAmount.
                    calAndSetAmount(av.Component, av.Rate / totalRateOfGstComponent * gstAmount);
                }
            }

            // Calculate Non-GST amount
            if (nonGstAmount != 0)
            {
                // Calculate total Rate of Non-GST-component of financial line
                decimal totalRateOfNonGstComponent = (decimal)components.Where(x => PurchasesImportService.HasNonGstTaxComponent(GetChildTaxCodes(x.TaxCodeId))).Sum(x => x.Rate);

                // Calculate amount based on rate. Then set the calculated amount to transaction component object
                foreach (var av in components.Where(x => PurchasesImportService.HasNonGstTaxComponent(GetChildTaxCodes(x.TaxCodeId))).Select(x => new { Component = x, Rate = (decimal)GetTaxCodeById(x.TaxCodeId).Rate }))
                {
                    // Withheld components receive a negated share: one withheld component and
                    // NonGSTAmount 12 gives -12.
                    calAndSetAmount(av.Component, av.Component is IWithheldComponent ? -(av.Rate / totalRateOfNonGstComponent * nonGstAmount) : av.Rate / totalRateOfNonGstComponent * nonGstAmount);
                }
            }

            // Calculate Import Duty amount
            if (importDutyAmount != 0)
            {
                // Calculate total Rate of Import Duty component of financial line
                decimal totalRateOfImportDutyComponent = (decimal)components.Where(x => PurchasesImportService.HasImportDutyTaxComponent(GetChildTaxCodes(x.TaxCodeId))).Sum(x => x.Rate);

                // Calculate amount based on rate. Then set the calculated amount to transaction component object
                foreach (var av in components.Where(x => PurchasesImportService.HasImportDutyTaxComponent(GetChildTaxCodes(x.TaxCodeId))).Select(x => new { Component = x, Rate = (decimal)GetTaxCodeById(x.TaxCodeId).Rate }))
                {
                    // Applied last, so a component that also matched the GST or Non-GST filter
                    // ends up with its import duty share, since each step overwrites the
                    // component's amount.
                    calAndSetAmount(av.Component, av.Rate / totalRateOfImportDutyComponent * importDutyAmount);
                }
            }
        }
    }
}
