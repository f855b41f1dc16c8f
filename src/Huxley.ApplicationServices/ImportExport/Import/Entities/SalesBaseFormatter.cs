/*
 * Builds sales invoices, orders and quotes from imported multi-row records: each record becomes
 * one line, and the first record also supplies the header fields. Each SetEntity overload clears
 * the per-document value buffer. For every record it then creates a line, buffers each mapped
 * column value by property name and passes the value through SetPropertyValue. After the first
 * record it sets the memo and credit terms, and each line then goes to the matching ProcessLine.
 * On record 0, ProcessLine handles the document action, an optional received payment for invoices
 * and orders, and freight; on every record it applies the tax code and can spread imported tax
 * amounts over the line's tax components. Helpers read buffered values by property name and record
 * index, and look up customer cards and tax codes through caches kept for the formatter's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// The state is shared across SetEntity calls. The property buffer is reset for each document,
    /// while the card, tax code and preferences caches are filled on first use and kept for the
    /// life of the instance, so later lookups by a reused formatter return the cached objects.
    /// </summary>
    public class SalesBaseFormatter : MultilineImportFormatter<ISaleEvent>
    {
        /// <summary>
        /// Company file used to create every service this formatter calls and to resolve default
        /// accounts.
        /// </summary>
        protected ISAPICompanyFile _companyFile;
        /// <summary>
        /// Tax codes keyed by id, loaded once on first access: from the shared data cache when one
        /// was given, otherwise by asking the tax code service for all items. Used both for
        /// GetTaxCodeById lookups and as the map handed to SetTaxLocally.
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
        /// Company preferences, fetched the first time a payment is built and then reused; only
        /// GroupUndepositedFunds is read from them.
        /// </summary>
        private IIntCompanyPreferences _preferences;
        /// <summary>
        /// Set to true when ProcessLine builds a payment, and reset to null when a DateInvoices
        /// column is handled on a record after the first.
        /// </summary>
        private bool? _IsPayment;
        private IDictionary<int, ITaxCode> _taxCodeCache;
        /// <summary>
        /// Raw column values per property name, appended record by record. With each property
        /// mapped once, entry n of a list is record n's value. Header fields are therefore read at
        /// index 0, and tax fields at the current record index.
        /// </summary>
        protected Dictionary<string, List<string>> _propertyValueBuffer = new Dictionary<string, List<string>>();
        /// <summary>
        /// Cards fetched by id. Each id is queried from the card service at most once per formatter
        /// instance.
        /// </summary>
        private readonly Dictionary<int, ICard> _cardCache = new Dictionary<int, ICard>();

        /// <summary>
        /// The cache goes to the base class and is also what TaxCodes checks; when it is null, tax
        /// codes are loaded from the tax code service instead.
        /// </summary>
        public SalesBaseFormatter(ISAPICompanyFile companyFile, IDataCache cache) : base(cache)
        {
            _companyFile = companyFile;
        }

        /// <summary>
        /// Builds an invoice from the records of one document. The first record fills header fields
        /// and triggers payment and freight handling, and every record adds one line. payment stays
        /// at its default unless the first record carries a positive AmountPaid.
        /// </summary>
        public virtual ISaleEvent SetEntity(
            ISaleEvent entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode,
            out IReceivePaymentEvent payment
        )
        {
            // Default for the out parameter; ProcessLine replaces it only when it builds a
            // payment.
            payment = default(IReceivePaymentEvent);
            // Clearing here keeps values buffered for a previous document out of the lookups for
            // this one.
            _propertyValueBuffer.Clear();

            var saleService = _companyFile.Application.CreateService<ISaleEventService>(_companyFile);
            var saleTaxService = _companyFile.Application.CreateService<ISaleEventServiceLocalTax>(_companyFile);

            var recordIndex = 0;
            var headerProcessed = false;
            foreach (var record in data)
            {
                // The record's ActivityId field is passed to GetNewInvoiceLine, which subclasses
                // may override; the mapping lookup runs again for every record.
                int id = mappings.FirstOrDefault(x => x.Property == "ActivityId").ColumnNumber;
                var currentLine = GetNewInvoiceLine(saleService, record.Fields[id]);
                // The line is added before the mappings run, so SetPropertyValue writes to a line
                // already on the entity and ProcessLine can find it with IndexOf.
                entity.Lines.Add(currentLine);
                foreach (PropertyMapping mapping in mappings)
                {
                    var value = record.Fields[mapping.ColumnNumber];
                    // Buffered before the switch, even for columns the switch then skips, so later
                    // buffer reads (address parts, payment fields, tax amounts) see every value.
                    StorePropertyValueInBuffer(mapping.Property, value);

                    switch (mapping.Property)
                    {
                        // Any non-empty value on the first record sets the tax-inclusive flag to
                        // true; the text itself is not parsed.
                        case "Inclusive":
                            if (headerProcessed || string.IsNullOrEmpty(value))
                            {
                                // continue moves to the next mapping, so empty values, and
                                // header-only columns on later records, are ignored here.
                                continue;
                            }
                            else
                            {
                                // Add when the key is absent, otherwise overwrite, so Add is never
                                // called for a key the properties already hold.
                                if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                                {
                                    entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                                }
                                else
                                {
                                    entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                                }
                            }
                            break;
                        // InvoiceType from the first record selects the layout number stored under
                        // "Layout".
                        case "InvoiceType":
                            if (headerProcessed || string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            else
                            {
                                SetPropertyLayout(entity.Properties, value);
                            }
                            break;
                        default:
                            // All other columns go to SetPropertyValue, which decides per column
                            // whether the value touches the header, the line, or only the buffer.
                            SetPropertyValue(mapping.Property, entity, currentLine, value, headerProcessed);
                            break;
                    }
                }
                // Runs once, after all first-record columns are buffered, so JournalMemo, CardId
                // and the payment-term columns are available.
                if (!headerProcessed)
                {
                    // A blank JournalMemo falls back to an "Imported ..." memo built from the
                    // customer card.
                    entity.SetPropertyValue("Memo", GetJournalMemo(GetPropertyValueFromBuffer("JournalMemo", 0, ""), entity.CardId));
                    SetPaymentTerms(entity, entity.CardId);
                }
                // recordIndex lets ProcessLine do header work only at 0 and read this record's tax
                // columns; payment is passed by ref because it can only be created there.
                entity = ProcessLine(saleService, saleTaxService, entity, currentLine, recordIndex, ref payment);
                recordIndex++;
                // From here on, header-only columns are skipped for the remaining records.
                headerProcessed = true;
            }

            return entity;
        }

        /// <summary>
        /// Same flow as the invoice overload, using the sale order services and order line type;
        /// the order ProcessLine can also produce a received payment.
        /// </summary>
        public virtual ISaleOrder SetEntity(
            ISaleOrder entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode,
            out IReceivePaymentEvent payment)
        {
            payment = default(IReceivePaymentEvent);
            // Clearing here keeps a previous document's values out of this order's buffer reads.
            _propertyValueBuffer.Clear();

            var orderService = _companyFile.Application.CreateService<ISaleOrderService>(_companyFile);
            var orderTaxService = _companyFile.Application.CreateService<ISaleOrderServiceLocalTax>(_companyFile);

            var recordIndex = 0;
            var headerProcessed = false;
            foreach (var record in data)
            {
                int id = mappings.FirstOrDefault(x => x.Property == "ActivityId").ColumnNumber;
                // Order lines come from GetNewOrderLine, which can be overridden like its invoice
                // counterpart and also receives the ActivityId field.
                var currentLine = GetNewOrderLine(orderService, record.Fields[id]);
                entity.Lines.Add(currentLine);
                foreach (PropertyMapping mapping in mappings)
                {
                    var value = record.Fields[mapping.ColumnNumber];
                    StorePropertyValueInBuffer(mapping.Property, value);

                    switch (mapping.Property)
                    {
                        case "Inclusive":
                            if (headerProcessed || string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            else
                            {
                                if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                                {
                                    entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                                }
                                else
                                {
                                    entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                                }
                            }
                            break;
                        case "InvoiceType":
                            if (headerProcessed || string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            else
                            {
                                SetPropertyLayout(entity.Properties, value);
                            }
                            break;
                        default:
                            SetPropertyValue(mapping.Property, entity, currentLine, value, headerProcessed);
                            break;
                    }
                }
                // Memo and credit terms are taken from the first record once its columns are all
                // buffered.
                if (!headerProcessed)
                {
                    entity.SetPropertyValue("Memo", GetJournalMemo(GetPropertyValueFromBuffer("JournalMemo", 0, ""), entity.CardId));
                    SetPaymentTerms(entity, entity.CardId);
                }
                // The order ProcessLine can return the entity produced by SetTaxLocally, so its
                // result replaces entity for the next record.
                entity = ProcessLine(orderService, orderTaxService, entity, currentLine, recordIndex, ref payment);
                recordIndex++;
                headerProcessed = true;
            }

            return entity;
        }

        /// <summary>
        /// Quote version of the same flow. It has no payment output, and its ProcessLine handles
        /// only the document action, freight and tax.
        /// </summary>
        public virtual ISaleQuote SetEntity(
            ISaleQuote entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode)
        {
            _propertyValueBuffer.Clear();

            var quoteService = _companyFile.Application.CreateService<ISaleQuoteService>(_companyFile);
            var quoteTaxService = _companyFile.Application.CreateService<ISaleQuoteServiceLocalTax>(_companyFile);

            var recordIndex = 0;
            var headerProcessed = false;
            foreach (var record in data)
            {
                int id = mappings.FirstOrDefault(x => x.Property == "ActivityId").ColumnNumber;
                // Quote lines come from GetNewQuoteLine, with the record's ActivityId field passed
                // along.
                var currentLine = GetNewQuoteLine(quoteService, record.Fields[id]);
                entity.Lines.Add(currentLine);
                foreach (PropertyMapping mapping in mappings)
                {
                    var value = record.Fields[mapping.ColumnNumber];
                    StorePropertyValueInBuffer(mapping.Property, value);

                    switch (mapping.Property)
                    {
                        case "Inclusive":
                            if (headerProcessed || string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            else
                            {
                                if (!entity.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                                {
                                    entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                                }
                                else
                                {
                                    entity.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
                                }
                            }
                            break;
                        case "InvoiceType":
                            if (headerProcessed || string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            else
                            {
                                SetPropertyLayout(entity.Properties, value);
                            }
                            break;
                        default:
                            SetPropertyValue(mapping.Property, entity, currentLine, value, headerProcessed);
                            break;
                    }
                }
                if (!headerProcessed)
                {
                    // Memo and credit terms are set from the first record exactly as for invoices
                    // and orders.
                    entity.SetPropertyValue("Memo", GetJournalMemo(GetPropertyValueFromBuffer("JournalMemo", 0, ""), entity.CardId));
                    SetPaymentTerms(entity, entity.CardId);
                }
                // There is no payment argument because quotes never create a received payment.
                entity = ProcessLine(quoteService, quoteTaxService, entity, currentLine, recordIndex);
                recordIndex++;
                headerProcessed = true;
            }

            return entity;
        }

        /// <summary>
        /// Parses the text as an InvoiceLayoutType name or number; when parsing fails, result holds
        /// the enum's default value. The stored number is the parsed value's hash code.
        /// </summary>
        private void SetPropertyLayout(IDictionary<string, PropertyObject> properties, string isInclusive)
        {
            Enum.TryParse(isInclusive, out InvoiceLayoutType result);

            if (!properties.ContainsKey("Layout"))
            {
                properties.Add("Layout", new PropertyObject(result.GetHashCode()));
            }
            else
            {
                properties["Layout"] = new PropertyObject(result.GetHashCode());
            }
        }

        /// <summary>
        /// Maps one imported column onto the entity header or the current line. Header targets are
        /// written only while headerProcessed is false, i.e. on the first record. Line targets
        /// (Job, Description, AccountNO, Amount) are written on every record. Returns true for
        /// every name it recognises, including names only consumed later from the buffer, and false
        /// otherwise.
        /// </summary>
        protected virtual bool SetPropertyValue(
            string propertyName,
            object entity,
            object line,
            string value,
            bool headerProcessed
        )
        {
            switch (propertyName)
            {
                // All four identity columns write CardId, and none is skipped when empty, so
                // whichever of them is mapped last decides the value.
                case "Name":
                case "Name2":
                case "CardID":
                case "RecordID":
                    if (!headerProcessed)
                    {
                        entity.SetPropertyValue("CardId", value.ToInteger());
                    }
                    return true;
                case "AddressLine1":
                case "AddressLine2":
                case "AddressLine3":
                case "AddressLine4":
                    if (!headerProcessed)
                    {
                        // Rebuilt from the first record's buffer on each address column, so by the
                        // last address column every mapped part is included. Blank parts are
                        // dropped, repeats are removed, and the rest are joined with CR LF: parts
                        // "1 High St", "", "Town" give "1 High St" and "Town" on two lines.
                        entity.SetPropertyValue("Address", string.Join("\r\n", new[] { "AddressLine1", "AddressLine2", "AddressLine3", "AddressLine4" }.Select(x => GetPropertyValueFromBuffer(x, 0, "")).Where(x => !string.IsNullOrEmpty(x)).Distinct()));
                    }
                    return true;
                case "SalesStatus":
                    return true;
                case "InvoicesNo":
                    if (!headerProcessed)
                    {
                        entity.SetPropertyValue("EventId", value);
                    }
                    return true;
                case "DateInvoices":
                    if (!headerProcessed)
                    {
                        // When ToDateTime yields null, the date falls back to
                        // DateUtility.TodayForServices().
                        entity.SetPropertyValue("DateOccurred", value.ToDateTime() ?? DateUtility.TodayForServices());
                    }
                    else
                    {
                        // On later records this column leaves the header date alone and clears the
                        // payment flag instead.
                        _IsPayment = null;
                    }
                    return true;
                case "CustomerPO":
                    if (!headerProcessed)
                    {
                        entity.SetPropertyValue("ReferenceForCard", value);
                    }
                    return true;
                case "DeliveryStatus":
                    return true;
                // Credit term columns are only buffered; SetPaymentTerms reads them from the first
                // record.
                case "Discount":
                case "PaymentTerms":
                case "DiscountDays":
                case "MonthlyCharges":
                case "BalancesDueDays":
                    return true;
                // Category, referral source, salesperson, shipping method and shipping date are
                // header-only and skipped when empty, leaving any existing value in place.
                case "Category":
                    if (!headerProcessed && !string.IsNullOrEmpty(value))
                    {
                        entity.SetPropertyValue("CategoryId", value.ToInteger());
                    }
                    return true;
                case "ReferralSource":
                    if (!headerProcessed && !string.IsNullOrEmpty(value))
                    {
                        entity.SetPropertyValue("ReferralSourceId", value.ToInteger());
                    }
                    return true;
                // Job is applied to the current line on every record, not only the first.
                case "Job":
                    if (!string.IsNullOrEmpty(value))
                    {
                        line.SetPropertyValue("JobId", value.ToInteger());
                    }
                    return true;
                // Each of the three salesperson columns sets SalesPersonId from its own value, so
                // the last non-empty one in mapping order wins.
                case "SalePersonLastName":
                case "SalePersonFirstName":
                case "SalePersonCardId":
                    if (!headerProcessed && !string.IsNullOrEmpty(value))
                    {
                        entity.SetPropertyValue("SalesPersonId", value.ToInteger());
                    }
                    return true;
                case "ShipmentVia":
                    if (!headerProcessed && !string.IsNullOrEmpty(value))
                    {
                        entity.SetPropertyValue("ShippingMethodId", value.ToInteger());
                    }
                    return true;
                case "ShippingDate":
                    if (!headerProcessed && !string.IsNullOrEmpty(value))
                    {
                        // The nullable result of ToDateTime is stored as is.
                        entity.SetPropertyValue("PromisedDate", value.ToDateTime());
                    }
                    return true;
                case "Comment":
                    if (!headerProcessed && !string.IsNullOrEmpty(value))
                    {
                        entity.SetPropertyValue("Comment", value);
                    }
                    return true;
                // JournalMemo is read from the buffer by SetEntity rather than handled here.
                case "JournalMemo":
                    return true;
                // Payment columns are read from the first record by ProcessLine and
                // GetPaymentDetails, and only when AmountPaid is positive.
                case "PaymentNotes":
                case "ChequeNumber":
                case "AccountName":
                case "AmountPaid":
                case "NameOnCard":
                case "CardNumber":
                case "ExpiryDate":
                case "BSB":
                case "PaymentMethod":
                case "AccountNumber":
                case "AuthorizationCode":
                    return true;
                case "Description":
                    if (!string.IsNullOrEmpty(value))
                    {
                        line.SetPropertyValue("Description", value);
                    }
                    return true;
                case "AccountNO":
                    if (!string.IsNullOrEmpty(value))
                    {
                        line.SetPropertyValue("AccountId", value.ToInteger());
                    }
                    return true;
                // Amount is written to the current line on every record.
                case "Amount":
                    line.SetPropertyValue("Amount.Value", value.ToDecimal(0));
                    return true;
                // Tax amount columns are buffered per record; ProcessLine reads them at the
                // current record index to replace the calculated component amounts.
                case "NonGSTAmount":
                case "TaxCode":
                case "TaxAmount":
                case "GSTAmount":
                case "LCTAmount":
                    return true;
                // Freight columns are read from the first record by ProcessLine to build the
                // freight line.
                case "FreightTaxCode":
                case "FreightNonGSTAmount":
                case "FreightTaxAmount":
                case "FreightGstAmount":
                case "FreightLctAmount":
                case "FreightAmount":
                    return true;
                case "IncTaxAmount":
                    return true;
                // Unrecognised names return false and change nothing, although their values are
                // already in the buffer.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes the five credit term fields. A non-blank PaymentTerms on the first record takes
        /// precedence, together with its related columns. When it is blank, the customer card's
        /// terms are copied instead. If there is no customer card, or it has no selling details or
        /// credit terms, the entity's terms are left as they were.
        /// </summary>
        protected void SetPaymentTerms(object entity, int? cardId)
        {
            TermsPaymentType paymentType;
            int numberOfDaysForDiscount;
            int numberOfDaysForBalanceDue;
            double discountForEarlyPayment;
            double chargeForLatePayment;

            var paymentTerms = GetPropertyValueFromBuffer("PaymentTerms", 0, "");
            if (string.IsNullOrWhiteSpace(paymentTerms))
            {
                // A null cardId becomes 0 and goes through the id check in GetCardById.
                var customer = GetCardById(cardId ?? 0) as ICustomer;
                if (customer == null || customer.SellingDetails == null || customer.SellingDetails.CreditTerms == null)
                {
                    return;
                }
                var term = customer.SellingDetails.CreditTerms;
                paymentType = term.PaymentType.GetValueOrDefault();
                numberOfDaysForDiscount = term.NumberOfDaysForDiscount;
                numberOfDaysForBalanceDue = term.NumberOfDaysForBalanceDue;
                discountForEarlyPayment = term.DiscountForEarlyPayment;
                chargeForLatePayment = term.ChargeForLatePayment;
            }
            else
            {
                // The numeric text is cast straight to TermsPaymentType; the day and rate columns
                // are also read from the first record.
                paymentType = (TermsPaymentType)paymentTerms.ToInteger();
                numberOfDaysForDiscount = GetPropertyValueFromBuffer("DiscountDays", 0, "").ToInteger(0);
                numberOfDaysForBalanceDue = GetPropertyValueFromBuffer("BalancesDueDays", 0, "").ToInteger(0);
                discountForEarlyPayment = GetPropertyValueFromBuffer("Discount", 0, "").ToDouble();
                chargeForLatePayment = GetPropertyValueFromBuffer("MonthlyCharges", 0, "").ToDouble();
            }

            entity.SetPropertyValue("CreditTerms.PaymentType", paymentType);
            entity.SetPropertyValue("CreditTerms.NumberOfDaysForDiscount", numberOfDaysForDiscount);
            entity.SetPropertyValue("CreditTerms.NumberOfDaysForBalanceDue", numberOfDaysForBalanceDue);
            entity.SetPropertyValue("CreditTerms.DiscountForEarlyPayment", discountForEarlyPayment);
            entity.SetPropertyValue("CreditTerms.ChargeForLatePayment", chargeForLatePayment);
        }

        /// <summary>
        /// Invoice line post-processing. On record 0 it sets the receivables account, the document
        /// action, an optional customer payment and the freight line. For every record it applies
        /// the record's tax code to the line, and can replace the computed tax with imported
        /// amounts.
        /// </summary>
        protected virtual ISaleEvent ProcessLine(
            ISaleEventService saleService,
            ITaxLocalOnlyService<ISaleEvent> taxService,
            ISaleEvent entity,
            ISaleEventFinancialLine line,
            int recordIndex,
            ref IReceivePaymentEvent payment
        )
        {
            // The index is taken before any freight line is appended; appended lines go after it,
            // so the index stays valid.
            var lineIndex = entity.Lines.IndexOf(line);
            if (recordIndex == 0)
            {
                // Only the first record sets the invoice's account, which becomes the default
                // receivables account.
                entity.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.AccountReceivable);
                entity.DocumentActionIntended = GetDocumentAction(GetPropertyValueFromBuffer("DeliveryStatus", 0, ""), entity.CardId);

                // A missing AmountPaid column reads as "0", so a payment is built only when the
                // first record holds a positive amount.
                var amountPaid = GetPropertyValueFromBuffer("AmountPaid", 0, "0").ToDecimal(0);
                if (amountPaid > 0)
                {
                    var paymentService = _companyFile.Application.CreateService<IReceivePaymentEventService>(_companyFile);

                    payment = paymentService.GetNewItem();

                    var paymentLine = paymentService.GetNewSaleEventLine();
                    // The payment gets a single line for the full amount paid, posted to the
                    // receivables account.
                    paymentLine.Amount.Value = amountPaid;
                    paymentLine.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.AccountReceivable);
                    payment.Lines.Add(paymentLine);

                    _IsPayment = true;
                    // Date, card and category are copied from the invoice; they are already set
                    // because ProcessLine runs after the first record's mappings.
                    payment.DateOccurred = entity.DateOccurred;
                    payment.CardId = entity.CardId;
                    payment.CategoryId = entity.CategoryId;
                    if (_preferences == null)
                    {
                        var preferencesService = _companyFile.Application.CreateService<ICompanyPreferencesService>(_companyFile);
                        _preferences = preferencesService.GetPreferences() as IIntCompanyPreferences;
                    }
                    // With grouped undeposited funds the payment goes to that default account;
                    // otherwise it goes to the default bank account.
                    if (_preferences.GroupUndepositedFunds)
                    {
                        payment.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.UndepositedFunds);
                    }
                    else
                    {
                        payment.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.Bank);
                    }
                    // Runs after payment.CardId is set, because GetPaymentDetails may fall back to
                    // that customer's stored payment details.
                    payment.PaymentBankingDetails = GetPaymentDetails(paymentService, payment);

                    var cardService = _companyFile.Application.CreateService<ICardService>(_companyFile);
                    var paymentCard = entity.CardId.HasValue ? cardService.GetItemById(entity.CardId.Value) : null;
                    if (paymentCard != null)
                    {
                        // An individual card with Name "Smith" and Name2 "Jo" on invoice "1001"
                        // gives "Smith, Jo for 1001"; company cards use CompanyName. With no card
                        // the memo is not set.
                        var paymentMemo = paymentCard.IsIndividual
                            ? paymentCard.Name + ", " + paymentCard.Name2
                            : paymentCard.CompanyName;
                        paymentMemo = paymentMemo + " for " + entity.EventId;
                        payment.Memo = paymentMemo;
                    }
                }

                // The invoice always gets a freight line, even with an amount of 0; a missing
                // freight account throws only when the amount is non-zero.
                var freightAmount = GetPropertyValueFromBuffer("FreightAmount", 0, "").ToDecimal(0);
                var freightAccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.SalesFreightChargesAccount).AccountId;
                if (!freightAccountId.HasValue && freightAmount != 0)
                {
                    throw new InvalidOperationException("Please specify an account for freight charges!");
                }
                var freightLine = saleService.GetNewFreightLine();
                entity.Lines.Add(freightLine);
                freightLine.AccountId = freightAccountId;
                freightLine.Amount.Value = freightAmount;

                // FreightTaxCode comes from the first record; when GetTaxCodeById returns null,
                // the freight line is left untaxed.
                var freightTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("FreightTaxCode", 0, "").ToInteger(0));
                if (freightTaxCode != null)
                {
                    var freightLineIndex = entity.Lines.IndexOf(freightLine);
                    // SetTaxLocally returns an entity, but only its taxed freight line is copied
                    // back; the invoice instance itself is kept.
                    var freightTaxedEntity = taxService.SetTaxLocally(entity, freightLineIndex, freightTaxCode, TaxCodes);
                    entity.Lines[freightLineIndex] = freightTaxedEntity.Lines[freightLineIndex];

                    // recordIndex is 0 inside this block, so these are the first record's freight
                    // tax columns.
                    var freightTaxAmount = GetPropertyValueFromBuffer("FreightTaxAmount", recordIndex, "").ToDecimal(0);
                    var freightGstAmount = GetPropertyValueFromBuffer("FreightGstAmount", recordIndex, "").ToDecimal(0);
                    var freightNonGstAmount = GetPropertyValueFromBuffer("FreightNonGSTAmount", recordIndex, "").ToDecimal(0);
                    var freightLctAmount = GetPropertyValueFromBuffer("FreightLctAmount", recordIndex, "").ToDecimal(0);
                    CalculateTaxAmount(
                        freightTaxAmount, freightGstAmount, freightNonGstAmount, freightLctAmount, ((ISaleEventFinancialLine)entity.Lines[freightLineIndex]).TaxTransaction.Component);
                }
            }

            // Tax code for the current record. On invoices, codes of type Basic or NotCollected
            // are not applied here, so the line keeps the tax state it already had.
            var voucherTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("TaxCode", recordIndex, "").ToInteger(0));
            if (voucherTaxCode != null && voucherTaxCode.CodeType != TaxCodeType.Basic && voucherTaxCode.CodeType != TaxCodeType.NotCollected)
            {
                // Only the line at lineIndex is copied from the taxed result into this invoice.
                var taxedEntity = taxService.SetTaxLocally(entity, lineIndex, voucherTaxCode, TaxCodes);
                entity.Lines[lineIndex] = taxedEntity.Lines[lineIndex];

                var taxAmount = GetPropertyValueFromBuffer("TaxAmount", recordIndex, "").ToDecimal(0);
                var gstAmount = GetPropertyValueFromBuffer("GSTAmount", recordIndex, "").ToDecimal(0);
                var nonGstAmount = GetPropertyValueFromBuffer("NonGSTAmount", recordIndex, "").ToDecimal(0);
                var lctAmount = GetPropertyValueFromBuffer("LCTAmount", recordIndex, "").ToDecimal(0);
                // Imported amounts overwrite the component amounts only when at least one of GST,
                // non-GST or LCT is non-zero; see CalculateTaxAmount.
                CalculateTaxAmount(
                    taxAmount, gstAmount, nonGstAmount, lctAmount, ((ISaleEventFinancialLine)entity.Lines[lineIndex]).TaxTransaction.Component);
            }
            return entity;
        }

        /// <summary>
        /// Order counterpart. No header account is set, a payment posts to the deposit account,
        /// freight is added only when non-zero, and every resolved tax code is applied.
        /// </summary>
        protected virtual ISaleOrder ProcessLine(
            ISaleOrderService orderService,
            ITaxLocalOnlyService<ISaleOrder> taxService,
            ISaleOrder entity,
            ISaleOrderFinancialLine line,
            int recordIndex,
            ref IReceivePaymentEvent payment
            )
        {
            var lineIndex = entity.Lines.IndexOf(line);
            if (recordIndex == 0)
            {
                entity.DocumentActionIntended = GetDocumentAction(GetPropertyValueFromBuffer("DeliveryStatus", 0, ""), entity.CardId);

                var amountPaid = GetPropertyValueFromBuffer("AmountPaid", 0, "0").ToDecimal(0);
                if (amountPaid > 0)
                {
                    var paymentService = _companyFile.Application.CreateService<IReceivePaymentEventService>(_companyFile);

                    payment = paymentService.GetNewItem();

                    var paymentLine = paymentService.GetNewSaleOrderLine();
                    paymentLine.Amount.Value = amountPaid;
                    // Payments against an order post to the default deposit account rather than
                    // receivables.
                    paymentLine.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.Deposit);
                    payment.Lines.Add(paymentLine);

                    _IsPayment = true;
                    payment.DateOccurred = entity.DateOccurred;
                    payment.CardId = entity.CardId;
                    payment.CategoryId = entity.CategoryId;
                    if (_preferences == null)
                    {
                        var preferencesService = _companyFile.Application.CreateService<ICompanyPreferencesService>(_companyFile);
                        _preferences = preferencesService.GetPreferences() as IIntCompanyPreferences;
                    }
                    if (_preferences.GroupUndepositedFunds)
                    {
                        payment.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.UndepositedFunds);
                    }
                    else
                    {
                        payment.AccountId = _companyFile.GetDefaultAccountId(DefaultAccountSettingType.Bank);
                    }
                    payment.PaymentBankingDetails = GetPaymentDetails(paymentService, payment);

                    var cardService = _companyFile.Application.CreateService<ICardService>(_companyFile);
                    var paymentCard = entity.CardId.HasValue ? cardService.GetItemById(entity.CardId.Value) : null;
                    if (paymentCard != null)
                    {
                        var paymentMemo = paymentCard.IsIndividual
                            ? paymentCard.Name + ", " + paymentCard.Name2
                            : paymentCard.CompanyName;
                        paymentMemo = paymentMemo + " for " + entity.EventId;
                        payment.Memo = paymentMemo;
                    }
                }

                var freightAmount = GetPropertyValueFromBuffer("FreightAmount", 0, "").ToDecimal(0);
                // Zero freight adds no line at all; non-zero freight without a configured freight
                // account throws.
                if (freightAmount != 0)
                {
                    var freightAccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.SalesFreightChargesAccount).AccountId;
                    if (!freightAccountId.HasValue)
                    {
                        throw new InvalidOperationException("Please specify an account for freight charges!");
                    }

                    var freightLine = orderService.GetNewFreightLine();
                    entity.Lines.Add(freightLine);
                    freightLine.AccountId = freightAccountId;
                    freightLine.Amount.Value = freightAmount;

                    var freightTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("FreightTaxCode", 0, "").ToInteger(0));
                    if (freightTaxCode != null)
                    {
                        var freightLineIndex = entity.Lines.IndexOf(freightLine);
                        // The entity returned by SetTaxLocally replaces the order, so later steps
                        // and the caller work with the taxed instance.
                        entity = taxService.SetTaxLocally(entity, freightLineIndex, freightTaxCode, TaxCodes);
                        var freight = (ISaleOrderFinancialLine)entity.Lines[freightLineIndex];

                        var freightTaxAmount = GetPropertyValueFromBuffer("FreightTaxAmount", recordIndex, "").ToDecimal(0);
                        var freightGstAmount = GetPropertyValueFromBuffer("FreightGstAmount", recordIndex, "").ToDecimal(0);
                        var freightNonGstAmount = GetPropertyValueFromBuffer("FreightNonGSTAmount", recordIndex, "").ToDecimal(0);
                        var freightLctAmount = GetPropertyValueFromBuffer("FreightLctAmount", recordIndex, "").ToDecimal(0);
                        CalculateTaxAmount(
                            freightTaxAmount, freightGstAmount, freightNonGstAmount, freightLctAmount, freight.TaxTransaction.Component);
                    }
                }
            }

            var voucherTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("TaxCode", recordIndex, "").ToInteger(0));
            // Unlike the invoice path, no tax code type is excluded here.
            if (voucherTaxCode != null)
            {
                entity = taxService.SetTaxLocally(entity, lineIndex, voucherTaxCode, TaxCodes);
                var voucher = (ISaleOrderFinancialLine)entity.Lines[lineIndex];

                var taxAmount = GetPropertyValueFromBuffer("TaxAmount", recordIndex, "").ToDecimal(0);
                var gstAmount = GetPropertyValueFromBuffer("GSTAmount", recordIndex, "").ToDecimal(0);
                var nonGstAmount = GetPropertyValueFromBuffer("NonGSTAmount", recordIndex, "").ToDecimal(0);
                var lctAmount = GetPropertyValueFromBuffer("LCTAmount", recordIndex, "").ToDecimal(0);
                CalculateTaxAmount(
                    taxAmount, gstAmount, nonGstAmount, lctAmount, voucher.TaxTransaction.Component);
            }
            return entity;
        }

        /// <summary>
        /// Quote counterpart. There is no account or payment handling: record 0 sets the document
        /// action and optional freight, then each record gets its tax code applied.
        /// </summary>
        protected virtual ISaleQuote ProcessLine(
            ISaleQuoteService quoteService,
            ITaxLocalOnlyService<ISaleQuote> taxService,
            ISaleQuote entity,
            ISaleQuoteFinancialLine line,
            int recordIndex
        )
        {
            var lineIndex = entity.Lines.IndexOf(line);
            if (recordIndex == 0)
            {
                entity.DocumentActionIntended = GetDocumentAction(GetPropertyValueFromBuffer("DeliveryStatus", 0, ""), entity.CardId);

                var freightAmount = GetPropertyValueFromBuffer("FreightAmount", 0, "").ToDecimal(0);
                // Zero freight adds no line; non-zero freight without a configured freight account
                // throws.
                if (freightAmount != 0)
                {
                    var freightAccountId = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.SalesFreightChargesAccount).AccountId;
                    if (!freightAccountId.HasValue)
                    {
                        throw new InvalidOperationException("Please specify an account for freight charges!");
                    }

                    var freightLine = quoteService.GetNewFreightLine();
                    entity.Lines.Add(freightLine);
                    freightLine.AccountId = freightAccountId;
                    freightLine.Amount.Value = freightAmount;

                    var freightTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("FreightTaxCode", 0, "").ToInteger(0));
                    if (freightTaxCode != null)
                    {
                        var freightLineIndex = entity.Lines.IndexOf(freightLine);
                        // The taxed entity replaces the quote, as on the order path.
                        entity = taxService.SetTaxLocally(entity, freightLineIndex, freightTaxCode, TaxCodes);
                        var freight = (ISaleQuoteFinancialLine)entity.Lines[freightLineIndex];

                        var freightTaxAmount = GetPropertyValueFromBuffer("FreightTaxAmount", recordIndex, "").ToDecimal(0);
                        var freightGstAmount = GetPropertyValueFromBuffer("FreightGstAmount", recordIndex, "").ToDecimal(0);
                        var freightNonGstAmount = GetPropertyValueFromBuffer("FreightNonGSTAmount", recordIndex, "").ToDecimal(0);
                        var freightLctAmount = GetPropertyValueFromBuffer("FreightLctAmount", recordIndex, "").ToDecimal(0);
                        CalculateTaxAmount(
                            freightTaxAmount, freightGstAmount, freightNonGstAmount, freightLctAmount, freight.TaxTransaction.Component);
                    }
                }
            }

            var voucherTaxCode = GetTaxCodeById(GetPropertyValueFromBuffer("TaxCode", recordIndex, "").ToInteger(0));
            if (voucherTaxCode != null)
            {
                // The current line's tax is applied and the taxed quote replaces entity before the
                // imported amounts are applied to its components.
                entity = taxService.SetTaxLocally(entity, lineIndex, voucherTaxCode, TaxCodes);
                var voucher = (ISaleQuoteFinancialLine)entity.Lines[lineIndex];

                var taxAmount = GetPropertyValueFromBuffer("TaxAmount", recordIndex, "").ToDecimal(0);
                var gstAmount = GetPropertyValueFromBuffer("GSTAmount", recordIndex, "").ToDecimal(0);
                var nonGstAmount = GetPropertyValueFromBuffer("NonGSTAmount", recordIndex, "").ToDecimal(0);
                var lctAmount = GetPropertyValueFromBuffer("LCTAmount", recordIndex, "").ToDecimal(0);
                CalculateTaxAmount(
                    taxAmount, gstAmount, nonGstAmount, lctAmount, voucher.TaxTransaction.Component);
            }
            return entity;
        }

        /// <summary>
        /// Overridable line factories. They receive the record's ActivityId field, which these base
        /// versions ignore.
        /// </summary>
        protected virtual ISaleEventFinancialLine GetNewInvoiceLine(ISaleEventService service, string lineTypeIndex)
        {
            return service.GetNewLine();
        }

        protected virtual ISaleOrderFinancialLine GetNewOrderLine(ISaleOrderService service, string lineTypeIndex)
        {
            return service.GetNewLine();
        }

        protected virtual ISaleQuoteFinancialLine GetNewQuoteLine(ISaleQuoteService service, string lineTypeIndex)
        {
            return service.GetNewLine();
        }

        /// <summary>
        /// Replaces tax component amounts with imported figures. When GST, non-GST and LCT are all
        /// zero nothing changes, and the calculated tax stands. Otherwise a non-zero TaxAmount is
        /// spread over all components. When TaxAmount is zero, each category amount is spread over
        /// that category's components only.
        /// </summary>
        private void CalculateTaxAmount(
            decimal effectiveTaxAmount,
            decimal gstAmount,
            decimal nonGstAmount,
            decimal lctAmount,
            IEnumerable<ITaxTransactionComponent> taxTranxComponents)
        {
            if (gstAmount != 0 || nonGstAmount != 0 || lctAmount != 0)
            {
                if (effectiveTaxAmount != 0)
                {
                    CalculateTaxAmountForCategory(taxTranxComponents, SalesImportService.TaxCodeCategory.Unknown, effectiveTaxAmount);
                }
                else
                {
                    CalculateTaxAmountForCategory(taxTranxComponents, SalesImportService.TaxCodeCategory.Gst, gstAmount);
                    CalculateTaxAmountForCategory(taxTranxComponents, SalesImportService.TaxCodeCategory.NonGst, nonGstAmount);
                    CalculateTaxAmountForCategory(taxTranxComponents, SalesImportService.TaxCodeCategory.Lct, lctAmount);
                }
            }
        }

        /// <summary>
        /// Spreads categoryAmount over the matching components in proportion to their tax code
        /// rates; the Unknown category matches every component. Example: rates 10 and 5 with an
        /// amount of 3 give 10/15*3 = 2 and 5/15*3 = 1. A zero amount leaves the components
        /// untouched.
        /// </summary>
        private void CalculateTaxAmountForCategory(
            IEnumerable<ITaxTransactionComponent> taxComponents, SalesImportService.TaxCodeCategory category, decimal categoryAmount)
        {
            if (categoryAmount != 0)
            {
                // Each component's tax code is looked up in TaxCodes. The query is lazy, so it is
                // evaluated again by the emptiness check, by Sum and by the loop.
                var filteredTaxes = taxComponents
                    .Select(x => new
                    {
                        Component = x,
                        CodeType = GetTaxCodeById(x.TaxCodeId).CodeType,
                        Rate = (decimal)GetTaxCodeById(x.TaxCodeId).Rate
                    })
                    .Select(x => new
                    {
                        Component = x.Component,
                        Rate = x.Rate,
                        Category = SalesImportService.GetTaxCodeCategory(x.CodeType)
                    })
                    .Where(x => category == SalesImportService.TaxCodeCategory.Unknown || x.Category == category);
                if (!filteredTaxes.IsNullOrEmpty())
                {
                    var rateTotal = filteredTaxes.Sum(x => x.Rate);
                    // A zero rate total becomes 1 so the division is defined; when every matched
                    // rate is zero, each component is set to 0.
                    if (rateTotal == 0)
                    {
                        rateTotal = 1;
                    }
                    foreach (var tax in filteredTaxes)
                    {
                        tax.Component.Amount.Value = (tax.Rate / rateTotal) * categoryAmount;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the payment's banking details. When IsNew() does not hold for the first record's
        /// PaymentMethod, every detail field is taken from the buffer. Otherwise the customer's
        /// stored payment details are copied, and the result is null when the customer or its
        /// payment method is missing.
        /// </summary>
        private IPaymentDetails GetPaymentDetails(
            IReceivePaymentEventService receivePaymentService,
            IReceivePaymentEvent payment
            )
        {
            var paymentDetails = receivePaymentService.GetNewPaymentDetails();
            // A missing PaymentMethod column reads as "0" before conversion.
            var paymentMethod = GetPropertyValueFromBuffer("PaymentMethod", 0, "0").ToInteger(0);

            if (paymentMethod.IsNew())
            {
                var customer = GetCardById(payment.CardId ?? 0) as ICustomer;
                if (customer == null || customer.PaymentDetails == null || customer.PaymentDetails.PaymentMethodId.IsNew()) return null;

                paymentDetails.PaymentMethodId = customer.PaymentDetails.PaymentMethodId;
                paymentDetails.Notes = customer.PaymentDetails.Notes;
                // The same details object is filled as both card details and bank details, so both
                // sets of fields are copied from the customer.
                var cashPaymentDetails = paymentDetails as ICardPaymentDetails;
                var cardPaymentDetails = customer.PaymentDetails as ICardPaymentDetails;
                cashPaymentDetails.CardName = cardPaymentDetails.CardName;
                cashPaymentDetails.CardNumber = cardPaymentDetails.CardNumber;
                cashPaymentDetails.AuthorisationCode = cardPaymentDetails.AuthorisationCode;
                var bankPaymentDetails = paymentDetails as IBankPaymentDetails;
                var defaultBankPaymentDetails = customer.PaymentDetails as IBankPaymentDetails;
                bankPaymentDetails.BankNumber = defaultBankPaymentDetails.BankNumber;
                bankPaymentDetails.AccountNumber = defaultBankPaymentDetails.AccountNumber;
                bankPaymentDetails.AccountName = defaultBankPaymentDetails.AccountName;
                bankPaymentDetails.ChequeNumber = defaultBankPaymentDetails.ChequeNumber;
            }
            else
            {
                paymentDetails.PaymentMethodId = paymentMethod;
                // The notes and card and bank fields all come from the first record; AccountName
                // is upper-cased and the rest are copied as imported.
                paymentDetails.Notes = GetPropertyValueFromBuffer("PaymentNotes", 0, "");
                (paymentDetails as ICardPaymentDetails).CardName = GetPropertyValueFromBuffer("NameOnCard", 0, "");
                (paymentDetails as ICardPaymentDetails).CardNumber = GetPropertyValueFromBuffer("CardNumber", 0, "");
                (paymentDetails as ICardPaymentDetails).AuthorisationCode = GetPropertyValueFromBuffer("AuthorizationCode", 0, "");
                (paymentDetails as IBankPaymentDetails).BankNumber = GetPropertyValueFromBuffer("BSB", 0, "");
                (paymentDetails as IBankPaymentDetails).AccountNumber = GetPropertyValueFromBuffer("AccountNumber", 0, "");
                (paymentDetails as IBankPaymentDetails).AccountName = GetPropertyValueFromBuffer("AccountName", 0, "").ToUpper();
                (paymentDetails as IBankPaymentDetails).ChequeNumber = GetPropertyValueFromBuffer("ChequeNumber", 0, "");
            }

            return paymentDetails;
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
        /// Returns the value stored for propertyName at recordIndex. defaultValue is returned when
        /// the property was never buffered or has too few entries, and negative indexes read entry
        /// 0. Example: after two records, asking for index 2 returns defaultValue.
        /// </summary>
        protected string GetPropertyValueFromBuffer(string propertyName, int recordIndex, string defaultValue)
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
        /// Maps the delivery code: P print, E email, B both, A ask. Any other value, including
        /// empty or null, uses the customer's InvoiceDelivery when the customer has selling details
        /// and a layout that is neither -1 nor ItemAccessOnly. In every other case the result is
        /// Print.
        /// </summary>
        protected DocumentAction GetDocumentAction(string value, int? cardId)
        {
            switch (value)
            {
                case "P":
                    return DocumentAction.Print;
                case "E":
                    return DocumentAction.Email;
                case "B":
                    return DocumentAction.Both;
                case "A":
                    return DocumentAction.Ask;
                case "":
                default:
                    if (cardId.HasValue)
                    {
                        var customer = GetCardById(cardId.Value) as ICustomer;
                        if (customer != null && customer.SellingDetails != null && customer.SellingDetails.InvoiceLayout != (InvoiceLayoutType)(-1) && customer.SellingDetails.InvoiceLayout != InvoiceLayoutType.ItemAccessOnly)
                        {
                            return customer.SellingDetails.InvoiceDelivery;
                        }
                    }
                    break;
            }
            return DocumentAction.Print;
        }

        /// <summary>
        /// Keeps a non-blank value as is. Otherwise it builds "Imported " plus "Name, Name2" for
        /// individuals or CompanyName for companies. With no customer card the memo is just
        /// "Imported " with its trailing space.
        /// </summary>
        protected string GetJournalMemo(string value, int? cardId)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
            string memo = "Imported ";
            if (cardId.HasValue)
            {
                var customer = GetCardById(cardId.Value) as ICustomer;
                if (customer != null)
                {
                    if (customer.IsIndividual)
                    {
                        memo += string.Format("{0}, {1}", customer.Name, customer.Name2);
                    }
                    else
                    {
                        memo += string.Format("{0}", customer.CompanyName);
                    }
                }
            }
            return memo;
        }

        /// <summary>
        /// Returns null for ids where IsNew() holds; other ids are read straight from the TaxCodes
        /// map.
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
        /// Card lookup through _cardCache; ids where IsNew() holds return null without calling the
        /// card service.
        /// </summary>
        protected ICard GetCardById(int id)
        {
            if (id.IsNew())
            {
                return null;
            }
            if (!_cardCache.ContainsKey(id))
            {
                // Whatever GetItemById returns is cached, null included, so a card that was not
                // found is not queried again.
                _cardCache.Add(id, _companyFile.Application.CreateService<ICardService>(_companyFile).GetItemById(id));
            }
            return _cardCache[id];
        }
    }
}
