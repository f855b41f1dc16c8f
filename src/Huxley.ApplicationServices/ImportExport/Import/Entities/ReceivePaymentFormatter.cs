/*
 * Turns a group of imported records into one receive-payment event. The first record supplies the
 * header fields and payment details, and every record adds one line that applies an amount to a
 * sale event. SetEntity reads each record's fields through the column mappings and switches on the
 * mapped property name. It builds the payment details from the company file's payment methods. A
 * flag set after the first record makes later records skip the header fields, so header columns
 * repeated on later rows have no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.API.Utilities;
    using VALNEVIK.Huxley.API.ValueObjects.ImportExport;
    using VALNEVIK.Huxley.Common;
    using VALNEVIK.Huxley.Services.API.AccessExport;
    using VALNEVIK.Huxley.Services.API.Core;
    using VALNEVIK.Huxley.Services.API.Entities;
    using VALNEVIK.Huxley.Utilities;

    internal class ReceivePaymentFormatter : MultilineImportFormatter<IReceivePaymentEvent>
    {
        /// <summary>
        /// Company file used to create the receive-payment and payment-method services and to read
        /// the default receipts account.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        internal ReceivePaymentFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(dataCache)
        {
            _companyFile = companyFile;
        }

        /// <summary>
        /// Fills the given entity from all records in order. Throws InvalidOperationException when
        /// a record yields no InvoiceNo or CustomerPONo value. The mode and identifyBy arguments
        /// are not read here.
        /// </summary>
        public override IReceivePaymentEvent SetEntity(IReceivePaymentEvent entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
        {
            // False only while the first record is processed; the header mappings check it so they
            // are applied once.
            var isDuplicate = false;
            new ReceivePaymentLineFormatter(this.Cache);
            var rpayService = _companyFile.Application.CreateService<IReceivePaymentEventService>(_companyFile);
            _companyFile.Application.CreateService<ISaleEventService>(_companyFile);
            // Loaded once so each payment method id can be matched to its type when the payment
            // details are built.
            var paymentMethods = _companyFile.Application.CreateService<IPaymentMethodService>(_companyFile).GetAllItems();
            // The default receipts account goes into every line's AccountId, so no import column
            // chooses the line account.
            var defaultBankAccount = _companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.Receipts).AccountId;

            // Default date, replaced only when the first record maps DateOccurred.
            entity.DateOccurred = DateUtility.TodayForServices();

            foreach (var line in data)
            {
                int? paymentMethodId;
                string notes = string.Empty;
                string accountName = string.Empty;
                string bsb = string.Empty;
                string cardName = string.Empty;
                string cardNumber = string.Empty;
                string authCode = string.Empty;
                string accNumber = string.Empty;
                string chequeNumber = string.Empty;

                // Per-record values are reset on each pass, so one record's invoice or payment
                // method does not carry into the next.
                paymentMethodId = null;
                int? saleEventId = null;
                // One new sale event line per record, added to entity.Lines after all mappings are
                // read.
                var l = rpayService.GetNewSaleEventLine();
                foreach (var mapping in mappings)
                {
                    // Each mapping gives the column index within the record that feeds its
                    // property.
                    var value = line.Fields[mapping.ColumnNumber];
                    switch (mapping.Property)
                    {
                        case "AccountId":
                            // Continue here moves on to the next mapping, which skips the
                            // assignment for every record after the first.
                            if (isDuplicate)
                                continue;
                            ((IBaseTransferEvent)entity).AccountId = value.ToInteger();
                            break;
                        case "Memo":
                            if (isDuplicate)
                                continue;
                            ((IBusinessDocument)entity).Memo = value;
                            break;
                        case "PaymentMethod":
                            if (isDuplicate)
                                continue;
                            paymentMethodId = value.ToInteger();
                            break;
                        case "PaymentNotes":
                            if (string.IsNullOrEmpty(value))
                                continue;
                            notes = value;
                            break;
                        case "ExpiryDate":
                            if (string.IsNullOrEmpty(value))
                                continue;
                            break;

                        // All four columns target CardId. The first one in mapping order whose
                        // value sets entity.CardId wins. Because that property persists across
                        // records, later columns and later records cannot replace it once it has a
                        // value.
                        case "FirstName":
                        case "LastName":
                        case "RecordId":
                        case "CardId":
                            if (string.IsNullOrEmpty(value))
                                continue;
                            if (entity.CardId.HasValue)
                                continue;
                            entity.CardId = value.ToInteger();
                            break;
                        case "IdNumber":
                        case "EventId":
                            if (isDuplicate || string.IsNullOrEmpty(value))
                                continue;
                            ((IBusinessDocument)entity).EventId = value;
                            break;
                        // Either column identifies the sale being paid. Within a record, the first
                        // one that gives a value is kept.
                        case "InvoiceNo":
                        case "CustomerPONo":
                            if (saleEventId.HasValue)
                                continue;
                            saleEventId = value.ToInteger();
                            break;
                        case "Amount":
                            // Set on every record, not only the first, since each record becomes
                            // its own line.
                            l.Amount.Value = value.ToDecimal(0);
                            break;
                        case "AccountNumber":
                            if (isDuplicate)
                                continue;
                            accNumber = value;
                            break;
                        // AccountName and DrawerAccountName share one local, so whichever mapping
                        // comes later overwrites it. AccountName is upper-cased and skipped when
                        // empty, while DrawerAccountName is taken as it is.
                        case "AccountName":
                            if (isDuplicate || string.IsNullOrEmpty(value))
                                continue;
                            accountName = value.ToUpper();
                            break;
                        case "DrawerAccountName":
                            if (isDuplicate)
                                continue;
                            accountName = value;
                            break;
                        case "BankBranch":
                        case "BSB":
                            if (isDuplicate)
                                continue;
                            bsb = value;
                            break;
                        case "ChequeNumber":
                            if (isDuplicate)
                                continue;
                            chequeNumber = value;
                            break;
                        case "CardName":
                            if (isDuplicate)
                                continue;
                            cardName = value;
                            break;
                        case "CardNumber":
                            if (isDuplicate)
                                continue;
                            cardNumber = value;
                            break;
                        case "AuthorisationCode":
                            if (string.IsNullOrEmpty(value))
                                continue;
                            authCode = value;
                            break;
                        case "DateOccurred":
                            if (isDuplicate)
                                continue;
                            entity.DateOccurred = value.ToDateTime() ?? DateUtility.TodayForServices();
                            break;
                        // These columns are dropped with no effect on the entity.
                        case "Id":
                        case "Rate":
                        case "CurrencyCode":
                        case "InvoiceDate":
                            continue;
                        default:
                            // Any other property is set by name through SetProperty, from the
                            // first record only.
                            if (!isDuplicate)
                                this.SetProperty(entity, mapping.Property, value);
                            break;
                    }
                }

                // Every record must yield a sale event id; otherwise the import stops with an
                // exception before the line is added.
                if (saleEventId.HasValue)
                {
                    l.SaleEventId = saleEventId.Value;
                }
                else
                {
                    throw new InvalidOperationException("Invoice not found!");
                }

                l.AccountId = defaultBankAccount;
                entity.Lines.Add(l);
                // Payment details are built only once, from the first record, and only when that
                // record maps a payment method.
                if (!isDuplicate && paymentMethodId != null)
                {
                    var details = rpayService.GetNewPaymentDetails();
                    details.PaymentMethodId = paymentMethodId.Value;
                    details.Notes = notes;

                    // Single throws if the id matches no payment method or more than one.
                    var paymentMethod = paymentMethods.Single(x => x.Id == paymentMethodId.Value);
                    // The method's type decides which detail interface the object is cast to: card
                    // fields for credit card and direct debit, bank fields for bank. Any other
                    // type keeps just the method id and notes.
                    if (paymentMethod.Type == PaymentType.CreditCard || paymentMethod.Type == PaymentType.DirectDebit)
                    {
                        ((ICardPaymentDetails)details).AuthorisationCode = authCode;
                        ((ICardPaymentDetails)details).CardName = cardName;
                        ((ICardPaymentDetails)details).CardNumber = cardNumber;
                    }
                    else if (paymentMethod.Type == PaymentType.Bank)
                    {
                        ((IBankPaymentDetails)details).AccountName = accountName;
                        ((IBankPaymentDetails)details).AccountNumber = accNumber;
                        ((IBankPaymentDetails)details).BankNumber = bsb;
                        ((IBankPaymentDetails)details).ChequeNumber = chequeNumber;
                    }

                    entity.PaymentBankingDetails = details;
                }

                // From here on, all header mappings are skipped.
                isDuplicate = true;
            }
            // Returns the same instance that was passed in, now holding one line per record.
            return entity;
        }
    }
}
