/*
 * Builds e-invoice payloads. A sale event, its customer and the company file become a send
 * payload, and a response container becomes a region-specific response payload. BuildSendPayload
 * reads the tax-inclusive flag once and passes it to BuildLines and GetSubtotal. Both of those
 * price lines through GetLineAmount, so line totals and the subtotal follow the same rule. The
 * compliance region decides whether ABN fields or NZBN and GST/IR fields are filled, for both
 * seller and buyer. GetReferenceNumbers parses bracketed key-value pairs from the card reference
 * into the purchase order and four reference-number fields.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.API.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Keeps no fields, so every value in a payload comes from the arguments of the call that
    /// builds it.
    /// </summary>
    public class EInvoicePayloadBuilder: IEInvoicePayloadBuilder
    {
        /// <summary>
        /// Builds the send payload. Freight, seller, buyer, lines and totals are derived from the
        /// arguments, and attachments come straight from the container, or an empty sequence when
        /// it has none.
        /// </summary>
        public EInvoicePayload BuildSendPayload(ISaleEvent saleEvent, ICustomer customer, ICompanyFile companyFile, BankAccountDetails sellerBankAccountDetails, IDictionary<int,ITaxCode> taxCodeDictionary, string defaultCurrencyCode, IEInvoiceContainer container)
        {
            // Defaults to tax-exclusive when the event has no on-screen tax-inclusive property;
            // the cast expects the stored value to be a bool.
            var isTaxInclusive = false;
            if (saleEvent.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen))
                isTaxInclusive = (bool)saleEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen];

            // Takes the address stored under key 1. If there is none, FirstOrDefault yields a
            // default pair, so Value is its type's default.
            var primaryAddress = customer.Addresses.FirstOrDefault(a => a.Key == 1).Value;

            // Freight stays 0, rate 0 and code null when there is no freight line or its tax code
            // is not in the dictionary.
            decimal freight = 0;       
            double freightTaxRate = 0;
            string freightTaxCode = null;

            // Only the first freight line is read here. Freight lines are also skipped by
            // BuildLines and GetSubtotal, so freight reaches the payload only through these
            // fields.
            var freightLine = saleEvent.Lines.FirstOrDefault(a => a is ISaleEventFreightLine) as ISaleEventFreightLine;
            
            if (freightLine != null)
            {
                // In tax-inclusive mode the freight tax is added, e.g. amount 10.00 with tax 1.00
                // gives 11.00, and a missing tax transaction counts as 0 tax. In exclusive mode
                // the 10.00 is used as it is.
                freight = isTaxInclusive ? freightLine.Amount.Value + (freightLine.TaxTransaction?.EffectiveTaxAmount.Value??0) : freightLine.Amount.Value;

                if (freightLine.TaxTransaction != null && taxCodeDictionary.ContainsKey(freightLine.TaxTransaction.TaxCodeId))
                {
                    var taxCode = taxCodeDictionary[freightLine.TaxTransaction.TaxCodeId];
                    freightTaxCode = taxCode.Code;
                    freightTaxRate = taxCode.Rate;
                }
            }

            // Any region other than Australia is treated as New Zealand, both for the country name
            // and for which identifier fields are filled.
            var isAU = companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia;
            var countryName = isAU ? "Australia" : "New Zealand";

            // Starts from the company address, then overrides country, email and phone with
            // company-level values.
            var sellerAddress = new Address(companyFile.Company.Address)
            {
                Country = countryName,
                EmailAddress = companyFile.Company.Email,
                PhoneNumber = companyFile.Company.PhoneNumber
            };

            var licence = companyFile.Licence;
            var company = companyFile.Company;

            // Outside Australia the company's ABN field is sent as the NZBN and SalesTaxNO as the
            // GST/IR number. The other region's fields are set to null.
            var seller = new SellerDetails
            {
                ID = licence.DataFileGuid.Value,
                BusinessName = company.CompanyName,
                TradingName = company.TradingName,
                ABN = isAU ? company.ABN : null,
                ABNBranch = isAU ? company.ABNBranch : null,
                BankAccountDetails = sellerBankAccountDetails,
                Address = sellerAddress,
                NZBN = !isAU ? company.ABN : null,
                GSTIRNumber = !isAU ? company.SalesTaxNO : null
            };

            var sellingDetails = customer.SellingDetails;

            // Individuals are named by joining Name and Name2 with a space, e.g. "Ann" and "Lee"
            // give "Ann Lee"; others use CompanyName. Region selection mirrors the seller block.
            var buyerDetails = new BuyerDetails
                {
                    UID = customer.UID.Value,
                    BusinessName = customer.IsIndividual ? customer.Name + " " + customer.Name2 : customer.CompanyName,
                    ABN = isAU ? sellingDetails.ABN.Number : null,
                    ABNBranch = isAU ? sellingDetails.ABN.Branch : null,
                    Address = new Address(primaryAddress),
                    NZBN = !isAU ? sellingDetails.NZBNNumber : null,
                    GSTIRNumber = !isAU ? sellingDetails.TaxIdNumber : null,                   
                };

            var lines = BuildLines(taxCodeDictionary, saleEvent.Lines, isTaxInclusive);

            // The returned dictionary always holds all five keys, so the indexers below cannot
            // miss.
            var referenceNumbers = GetReferenceNumbers(saleEvent.ReferenceForCard);

            // Currency falls back to the default when no foreign code is set, and a blank purchase
            // order becomes null. BalanceDue is the total including tax less paid-to-date net of
            // allocations, e.g. amount 100, tax 10, paid 30, allocated 5 gives 110 - 25 = 85.
            return new EInvoicePayload
            {
                UID = saleEvent.UID.Value,
                Comment = saleEvent.Comment,
                Currency = string.IsNullOrWhiteSpace(saleEvent.ForeignCurrencyCode) ? defaultCurrencyCode : saleEvent.ForeignCurrencyCode,
                DueDate = saleEvent.DueDate,
                InvoiceDate = saleEvent.DateOccurred,
                Freight = freight,
                FreightTaxCode = freightTaxCode,
                FreightTaxRate = freightTaxRate,
                InvoiceNumber = saleEvent.EventId,
                PaymentID = saleEvent.EventId,
                CustomerPO = string.IsNullOrWhiteSpace(referenceNumbers["CustomerPO"]) ? null : referenceNumbers["CustomerPO"],
                TenderReferenceNumber = referenceNumbers["TN"],
                ProjectReferenceNumber = referenceNumbers["PN"],
                ContractReferenceNumber = referenceNumbers["CN"],
                BuyerReferenceNumber = referenceNumbers["BR"],
                IsTaxInclusive = isTaxInclusive,
                BalanceDue = saleEvent.Amount.Value + saleEvent.EffectiveTaxAmount.Value - (saleEvent.PaidToDate.Value - saleEvent.AllocatedAmount.Value),
                Subtotal = GetSubtotal(taxCodeDictionary, saleEvent, isTaxInclusive),
                TotalAmount = saleEvent.Amount.Value + saleEvent.EffectiveTaxAmount.Value,
                TotalTax = saleEvent.EffectiveTaxAmount.Value,
                SellerDetails = seller,

                BuyerDetails = buyerDetails,

                Lines = lines,
                Attachments = container.Attachments ?? Enumerable.Empty<IEInvoiceAttachment>()
            };
        }

        /// <summary>
        /// Only New Zealand gets the NZ payload, with the business number as NZBN. Every other
        /// region gets the AU payload with it as ABN. A missing timestamp becomes the local current
        /// time.
        /// </summary>
        public IEInvoiceSendPayload BuildResponsePayload(IEInvoiceRespondContainer container, ComplianceRegion region)
        {
            if (region == ComplianceRegion.NewZealand)
            {
                return new EInvoiceRespondNZPayload
                {
                    NZBN = container.BusinessNumber,
                    InvoiceNumber = container.InvoiceNumber,
                    Timestamp = container.Timestamp ?? DateTime.Now,
                    StatusCode = container.StatusCode,
                    ResponseCode = container.ResponseCode,
                    ResponseReason = container.ResponseReason
                };
            }
            return new EInvoiceRespondAUPayload
            {
                ABN = container.BusinessNumber,
                InvoiceNumber = container.InvoiceNumber,
                Timestamp = container.Timestamp ?? DateTime.Now,
                StatusCode = container.StatusCode,
                ResponseCode = container.ResponseCode,
                ResponseReason = container.ResponseReason
            };
        }
        /// <summary>
        /// Sums GetLineAmount over every line that is not a header, subtotal or freight line, so
        /// freight is left out and the inclusive rule matches the line totals. GetLineAmount casts
        /// each remaining line to a financial line, so these lines are expected to be financial
        /// ones.
        /// </summary>
        private decimal GetSubtotal(IDictionary<int, ITaxCode> taxCodeDictionary, ISaleEvent saleEvent, bool isTaxInclusive)
        {
            return saleEvent.Lines.Where(a => !(a is ISaleEventHeaderLine) &&
                !(a is ISaleEventSubTotalLine) &&
                !(a is ISaleEventFreightLine)).Sum(line => GetLineAmount(taxCodeDictionary, line, isTaxInclusive));
        }

        /// <summary>
        /// Expects a financial line with a tax transaction. Exclusive mode returns the raw amount.
        /// Inclusive mode adds the tax, e.g. 100 + 10 = 110, but for DutyAndTax and Free code types
        /// subtracts it, giving 90. A code id missing from the dictionary leaves the type
        /// Undefined, which takes the adding branch.
        /// </summary>
        private decimal GetLineAmount(IDictionary<int, ITaxCode> taxCodeDictionary, ISaleEventLineBase line, bool isTaxInclusive)
        {
            var amount = ((ISaleEventFinancialLine)line).Amount.Value;
            var tax = ((ISaleEventFinancialLine)line).TaxTransaction;
            var taxAmount = tax.EffectiveTaxAmount.Value;
            var taxCodeType = TaxCodeType.Undefined;
            if (taxCodeDictionary.ContainsKey(tax.TaxCodeId))
            {
                taxCodeType = taxCodeDictionary[tax.TaxCodeId].CodeType;
            }

            if (isTaxInclusive)
            {
                //Some AU sales lines does not include GST amount in the line's amount - specifically
                //Zero-rated (input taxed) sales lines - so the rest of the amount is excluded for AI to
                //calculate taxes. Subtracting actual tax amount to get AI work?
                if (taxCodeType == TaxCodeType.DutyAndTax || taxCodeType == TaxCodeType.Free)
                    return amount - taxAmount;
                return amount + taxAmount;
            }
            return amount;
        }
        /// <summary>
        /// Emits one invoice line per sale line except freight and header lines. Subtotal lines are
        /// kept here although GetSubtotal skips them. Lines that are not financial lines keep total
        /// 0, tax code null and rate 0.
        /// </summary>
        private IEnumerable<IEInvoiceLine> BuildLines(IDictionary<int, ITaxCode> taxCodeDictionary, IList<ISaleEventLineBase> lines, bool isTaxInclusive)
        {
            var invoiceLines = new List<IEInvoiceLine>();
            foreach (var line in lines)
            {
                if (line is ISaleEventFreightLine || line is ISaleEventHeaderLine)
                    continue;

                decimal? unitCount = null;
                string unitOfMeasure = null;
                decimal? unitPrice = null;
                decimal? unitAmountInclusive = null;
                string taxCode = null;
                decimal total = 0;
                double taxRate = 0;

                var itemLine = line as ISaleEventItemLine;
                if (itemLine != null)
                {
                    unitCount = itemLine.UnitCount; //ItemLine does not allow null
                    unitOfMeasure = itemLine.UnitOfMeasure; //ItemLine does not allow null
                    unitPrice = itemLine.UnitAmount.Value; //ItemLine does not allow null
                    // A missing inclusive unit amount becomes 0 for item lines, while the
                    // sale-line branch below leaves it null.
                    unitAmountInclusive = itemLine.UnitAmountInclusive ?? 0;
                }

                // This block runs after the item-line block, so a line matching both interfaces
                // ends up with the sale line's values.
                var saleEventLine = line as ISaleEventLine;
                if (saleEventLine != null)
                {
                    unitCount = saleEventLine.UnitCount; //SaleLine allows nulls
                    unitOfMeasure = saleEventLine.UnitOfMeasure; //SaleLine allows nulls
                    unitPrice = saleEventLine.UnitAmount; //SaleLine allows null
                    unitAmountInclusive = saleEventLine.UnitAmountInclusive; //SaleLine allows null
                }

                var financialLine = line as ISaleEventFinancialLine;
                if (financialLine != null)
                {
                    // Uses the same pricing rule as the subtotal, so line totals and Subtotal stay
                    // consistent.
                    total = GetLineAmount(taxCodeDictionary, financialLine, isTaxInclusive);

                    // Code and rate are filled only when the tax code id is in the dictionary.
                    if (taxCodeDictionary.ContainsKey(financialLine.TaxTransaction.TaxCodeId))
                    {
                        var taxCodeObj = taxCodeDictionary[financialLine.TaxTransaction.TaxCodeId];
                        taxCode = taxCodeObj.Code;
                        taxRate = taxCodeObj.Rate;
                    }

                }

                // Non-voucher lines keep a null discount. A voucher line's missing percent becomes
                // 0, and the voucher item block runs later, so it overrides the voucher line
                // value.
                decimal? discountPercent = null;
                var voucherLine = line as IVoucherLine;
                if (voucherLine != null)
                    discountPercent = voucherLine.PercentDiscount.GetValueOrDefault(); //SaleLine allows null
                var voucherItemLine = line as IVoucherItemLine;
                if (voucherItemLine != null)
                    discountPercent = voucherItemLine.PercentDiscount; //ItemLine does not allow null

                invoiceLines.Add(new EInvoiceLine
                {
                    Description = line.Description,
                    DiscountPercent = discountPercent,
                    TaxCode = taxCode,
                    TaxRate = taxRate,
                    Total = total,
                    UnitCount = unitCount,
                    UnitPriceExGST = unitPrice,
                    UnitPriceIncGST = unitAmountInclusive,
                    UnitOfMeasure = unitOfMeasure
                });
            }
            return invoiceLines;
        }

        /// <summary>
        /// Parses a reference such as "PO123 [TN:T1; PN:P2]". The bracket text "TN:T1; PN:P2"
        /// splits into pairs that set TN to T1 and PN to P2, and because a reference was found
        /// CustomerPO becomes "PO123".
        /// </summary>
        private Dictionary<string, string> GetReferenceNumbers(string referenceForCard)
        {
            // Every reference key starts empty and CustomerPO starts as the whole reference, so
            // any early return reports the unparsed reference as the purchase order.
            var dictionary = new Dictionary<string, string>
            {
                {"TN", "" }, //Tender Reference Number
                {"PN", "" }, //Project Reference Number
                {"CN", "" }, //Contract Reference Number
                {"BR", "" }, //Buyer Reference Number
                {"CustomerPO", referenceForCard } //Customer Purchase Order
            };

            if (string.IsNullOrWhiteSpace(referenceForCard))
                return dictionary;

            //Reference must contain at least one [] among which key-value pairs are separated by semi-colons
            if (!referenceForCard.Contains("[") || !referenceForCard.Contains("]") && Regex.Matches(referenceForCard, @"\[").Count > 1 || Regex.Matches(referenceForCard, @"\]").Count > 1)
                return dictionary;

            var startBracket = referenceForCard.IndexOf("[");
            var endBracket = referenceForCard.IndexOf("]");

            // A closing bracket before the opening one, e.g. "]x[", leaves the defaults.
            if (startBracket > endBracket)
                return dictionary;

            // Only the text between the first "[" and the first "]" is parsed.
            var keyValuePairs = referenceForCard.Substring(startBracket + 1, endBracket - startBracket - 1).Split(';');

            foreach (var pair in keyValuePairs)
            {
                // Pairs without exactly one colon, e.g. "TN:a:b", are ignored. Keys are trimmed
                // and upper-cased before lookup, so "tn" matches TN, unknown keys are dropped, and
                // a CustomerPO pair becomes CUSTOMERPO and never matches.
                var splitPair = pair.Split(':');
                if (splitPair.Length == 2)
                {
                    var key = splitPair[0].ToUpper().Trim();
                    var value = splitPair[1].Trim();
                    if (dictionary.ContainsKey(key))
                        dictionary[key] = value;
                }
            }

            // The purchase order is cut to the text before the bracket only when one of the four
            // references was found. Otherwise CustomerPO keeps the whole reference, brackets
            // included.
            if (dictionary["TN"] != string.Empty || dictionary["PN"] != string.Empty || dictionary["CN"] != string.Empty || dictionary["BR"] != string.Empty)
            {
                dictionary["CustomerPO"] = referenceForCard.Substring(0, startBracket).Trim();
            }

            return dictionary;
        }
    }
}
