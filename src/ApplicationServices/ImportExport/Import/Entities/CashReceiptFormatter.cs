/*
 * Builds one cash receipt event from a group of import records. The first record fills the header:
 * currency, account, card, memo, date, category and payment details. Each later record becomes one
 * receipt line with an amount, allocation account, job and tax code. When a line has a tax code,
 * the service's SetTax attaches a tax transaction, and the record's imported tax amounts are
 * spread over its components. Tax codes and currencies are cached per formatter instance, so
 * repeated codes hit the company file only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class CashReceiptFormatter : MultilineImportFormatter<ICashReceiptEvent>
    {
        /// <summary>
        /// Company file used to create the receipt, tax code and currency services.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        private string memo = string.Empty;

        /// <summary>
        /// Tax codes keyed by id; filled lazily by GetTaxCodeById.
        /// </summary>
        private Dictionary<int, ITaxCode> _taxCodeCache = new Dictionary<int, ITaxCode>();
        /// <summary>
        /// Currencies keyed by the exact code string, so codes differing only in case are looked up
        /// separately.
        /// </summary>
        private readonly Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();

        internal CashReceiptFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(dataCache)
        {
            _companyFile = companyFile;
        }

		/// <summary>
		/// The deposit flag is false only while the first record is processed, so that record sets
		/// header fields and every later record adds a line. Fields that only apply to one kind of
		/// record are skipped in the other.
		/// </summary>
		public override ICashReceiptEvent SetEntity(ICashReceiptEvent entity, IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
		{
			var deposit = false;
			var linefomatter = new CashReceiptLineFormatter(Cache);
			// The receipt service supplies new lines, the payment details object and the SetTax
			// calculation used below.
			var crs = _companyFile.Application.CreateService<ICashReceiptService>(_companyFile);
			_companyFile.Application.CreateService<ITaxCodeService>(_companyFile);
		    // One payment details object is filled from the header record and attached to the
		    // entity there.
		    IPaymentDetails bankDetails = crs.GetNewPaymentDetails();

            // Materialised once because the mappings are searched and looped over for every
            // record.
            var mapping = mappings.ToList();

		    // Default date; a mapped DateOccurred on the header record overwrites it.
		    entity.DateOccurred = DateUtility.TodayForServices();
			foreach (var record in data)
			{
				var taxCode = string.Empty;
				// Per-record accumulators: taxLine sums NonGST, import duty and effective tax
				// columns; line holds the amount.
				var taxLine = 0M;
				var line = 0M;
				// Currency is read from the header record only. Single throws if CurrencyCode is
				// mapped more than once. An unknown or blank code leaves the receipt in local
				// currency.
				if (!deposit && mapping.Any(a => a.Property.Equals("CurrencyCode")))
				{
					var f = mapping.Single(a=>a.Property.Equals("CurrencyCode"));
					var column = record.Fields[f.ColumnNumber];
					var curr = GetCurrencyByCode(column);
					if (curr != null)
					{
						entity.ForeignCurrencyId = curr.Id;
						entity.ForeignCurrencyCode = curr.Code;
                        var er = "";
						 if(mapping.Any(a => a.Property.Equals("ExchangeRate")))
						 {
                             var fm = mapping.Single(a => a.Property.Equals("ExchangeRate"));
						    er = record.Fields[fm.ColumnNumber];
						 }

					    entity.CurrencyExchangeRate = er.ToDecimal(1);
					}
				}

				// Created for every record, but only added to the entity for line records.
				var l = crs.GetNewLine();
				foreach (var map in mapping)
				{
					var data1 = record.Fields[map.ColumnNumber];
					switch (map.Property)
					{
                        case "AccountId":
							if (string.IsNullOrEmpty(data1))
							{
								break;
							}
							// The first non-empty AccountId in mapping order wins, and later
							// records cannot change it.
							if (entity.AccountId == null)
							{
                                entity.AccountId = data1.ToInteger();
							}
						    break;
                        case "Inclusive":
                            if (!string.IsNullOrEmpty(data1) && !deposit)
                            {
                                entity.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
                            }
                            break;
					    // All four columns feed the same CardId, so the first non-empty one in
					    // mapping order is used.
					    case "FirstName":
						case "LastName":
						case "RecordId":
						case "CardId":
							if (string.IsNullOrEmpty(data1))
							{
								break;
							}
							if (entity.CardId == null)
							{
                                entity.CardId = data1.ToInteger();
							}
                            break;
					    case "Memo":
					        if (!deposit)
					        {
                                // An empty memo column still produces a memo, using the fixed
                                // default text.
                                entity.Memo = string.IsNullOrEmpty(data1) ? "Imported Receive Money" : data1;
					        }
					        break;
						case "Description":
							l.Description = data1;
							break;
					    case "PaymentMethod":
							if (!deposit && data1.IsInteger())
						    {
						        // IsInteger is checked first, so Value on the converted result is
						        // not read for non-numeric input.
						        bankDetails.PaymentMethodId = data1.ToInteger().Value;
						    }
						    break;
						case "AllocationAccountId":
							if (!deposit)
							{
								break;
							}
							l.AccountId = data1.ToInteger();
							break;
						// Amount and ExTaxAmount both write the same variable, so whichever is
						// mapped later wins.
						case "Amount":
                            line = data1.ToDecimal(0);
							break;
					    case "ExTaxAmount":
					        line = data1.ToDecimal(0);
					        break;
                        case "JobId":
					        if (!deposit || string.IsNullOrEmpty(data1))
					        {
					            break;
					        }
					        l.JobId = data1.ToInteger();
					        break;
						case "TaxCodeId":
							if (!deposit)
							{
								break;
							}
							taxCode = data1;
							break;
				        case "NonGSTAmount":
						case "ImportDutyAmount":
						case "EffectiveTaxAmount":
                            // Blank tax columns are skipped; the rest add up, e.g. 2.50 + 1.00
                            // gives taxLine 3.50.
                            if (string.IsNullOrEmpty(data1))
				            {
				                break;
				            }
						    taxLine += data1.ToDecimal(0);
				            break;
                        case "CategoryId":
							if (!deposit)
							{
								if (string.IsNullOrEmpty(data1))
								{
									break;
								}
								entity.CategoryId = data1.ToInteger();
							}
				            break;
				        case "EventId":
							if (!deposit)
							{
								entity.EventId = data1;
							}
				            break;
				        case "IsYearEndAdjustment":
				            if (!deposit)
				            {
                                ((ISAPICashReceiptEvent)entity).DateOccurredIs13Period = data1 == "Y";
				            }
				            break;
						case "DateOccurred":
							if (!deposit)
							{
								// A leading asterisk marks a 13th-period date: "*30/06/2024" is
								// parsed without the asterisk and sets DateOccurredIs13Period.
								// Unparseable dates fall back to today.
								if (!string.IsNullOrEmpty(data1) && data1.Substring(0, 1) == "*")
								{
									entity.DateOccurred = data1.TrimStart('*').ToDateTime() ??
															  DateUtility.TodayForServices();
									((ISAPICashReceiptEvent)entity).DateOccurredIs13Period = true;
								}
								else
								{
									entity.DateOccurred = data1.ToDateTime() ?? DateUtility.TodayForServices();
								}
							}
							break;
                        // Bank fields are written through IBankPaymentDetails, and card fields
                        // below through ICardPaymentDetails, on the same details object.
                        case "AccountName":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as IBankPaymentDetails).AccountName = data1.ToUpper();
                            }
				            break;
				        case "BankNumber":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as IBankPaymentDetails).BankNumber = data1;
                            }
				            break;
				        case "AccountNumber":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as IBankPaymentDetails).AccountNumber = data1;
							}
				            break;
				        case "ChequeNumber":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as IBankPaymentDetails).ChequeNumber = data1;
							}
				            break;
				        case "Notes":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
				                ((IPaymentDetails)(bankDetails as IBankPaymentDetails)).Notes = data1;
				            }
				            break;
				        case "CardNumber":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as ICardPaymentDetails).CardNumber = data1;
				            }
				            break;
				        case "CardName":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as ICardPaymentDetails).CardName = data1;
				            }
				            break;
				        case "AuthorisationCode":
				            if (!deposit && !string.IsNullOrEmpty(data1))
				            {
								(bankDetails as ICardPaymentDetails).AuthorisationCode = data1;
				            }
				            break;
				        // These columns are read here without effect; currency and rate are
				        // handled before this loop.
				        case "IncTaxAmount":
				            break;
						case "CurrencyCode":
							 break;
                        case "ExchangeRate":
				            break;
                        // Unlisted mapped properties are handed to SetProperty on the header
                        // record only.
                        default:
							if (!deposit)
							{
								SetProperty(entity, map.Property, data1);
							}
				            break;
					}

				}
				if (deposit)
				{
					// Foreign amounts are converted to local by dividing by the rate and rounding,
					// e.g. 100 at rate 0.8 gives 125.00.
					if (entity.ForeignCurrencyId != null)
					{
						l.AmountForeign = line;
						l.Amount.Value = RoundingUtility.RoundLocalCurrency(line / entity.CurrencyExchangeRate.GetValueOrDefault(1));
					}
					else
				    {
				        l.Amount.Value = line;
				    }

					// The line is added before tax is applied because SetTax addresses it by its
					// index in entity.Lines.
					entity.Lines.Add(l);

					ITaxCode tc = GetTaxCodeById(taxCode.ToInteger());
					if (tc != null)
					{
						int lindex = entity.Lines.IndexOf(l);
						// The line is re-read from the entity returned by SetTax, and its amounts
						// are written again on that instance.
						l = (ICashReceiptEventLine)crs.SetTax(entity, lindex, tc).Lines[lindex];
						if (l.TaxTransaction != null)
						{
							if (entity.ForeignCurrencyId != null)
							{
								l.AmountForeign = line;
								l.Amount.Value =RoundingUtility.RoundLocalCurrency(line / entity.CurrencyExchangeRate.GetValueOrDefault(1));
							}
							else
							{
								l.Amount.Value = line;
							}

							// Get the actual amounts for the components
							foreach (var component in l.TaxTransaction.Component)
							{
								// Zero-rate components get no amount. Each other component gets
								// taxLine in proportion to its rate: with rates 5 and 10 and
								// taxLine 30, they receive 10 and 20.
								if (component.Rate > 0)
								{
									if (entity.ForeignCurrencyId != null)
									{
										component.AmountForeign =
											(decimal)(component.Rate / l.TaxTransaction.Component.Sum(x => x.Rate)) *
											taxLine;
										// The foreign component amount is converted to local with
										// the same rate and rounding as the line amount.
										component.Amount.Value = RoundingUtility.RoundLocalCurrency(component.AmountForeign / entity.CurrencyExchangeRate.GetValueOrDefault(1));
									}
									else
									{
										component.Amount.Value =
											(decimal)(component.Rate / l.TaxTransaction.Component.Sum(x => x.Rate)) *
											taxLine;
									}

								}
							}

							// Make sure the line has the proper transaction object
							entity.Lines[lindex].TaxTransaction = l.TaxTransaction;
						}
					}
				}
				else
				{
                    // The header record attaches the filled payment details to the receipt.
                    entity.PaymentBankingDetails = (ICardPaymentDetails)bankDetails;
				}

				// From here on, every record is treated as a line record.
				deposit = true;
			}

			return entity;
		}

		/// <summary>
		/// A null id returns null without a lookup. Whatever the service returns for an id is
		/// stored, so each id is queried at most once.
		/// </summary>
		private ITaxCode GetTaxCodeById(int? taxCodeId)
		{
			if (taxCodeId == null)
			{
				return null;
			}

			if (!_taxCodeCache.ContainsKey(taxCodeId.Value))
			{
				_taxCodeCache.Add(taxCodeId.Value, _companyFile.Application.CreateService<ITaxCodeService>(_companyFile).GetItemById(taxCodeId.Value));
			}

			return _taxCodeCache[taxCodeId.Value];
		}

        protected ICurrency GetCurrencyByCode(string code)
        {
            // Blank or whitespace codes return null without a lookup or cache entry.
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            if (!_currencyCache.ContainsKey(code))
            {
                _currencyCache.Add(code, _companyFile.Application.CreateService<ICurrencyService>(_companyFile).GetCurrencyByCode(code));
            }

            return _currencyCache[code];
        }
    }
}
