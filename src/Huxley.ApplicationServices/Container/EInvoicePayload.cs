/*
 * Builds the e-invoice send payload and turns it into JSON. EInvoicePayload holds the invoice
 * header, totals, seller and buyer details, lines and attachments; ToJson serializes the whole
 * object graph with Newtonsoft.Json. Address can be built either from a free-text address split
 * into street, city and a state-and-postcode line, or from an IAddress whose fields are copied
 * across.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ValueObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using Huxley.API.ApplicationServices.Container;

    public class EInvoicePayload : IEInvoiceSendPayload
    {
        public Guid UID { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string CustomerPO { get; set; }
        public string TenderReferenceNumber { get; set; }
        public string ProjectReferenceNumber { get; set; }
        public string ContractReferenceNumber { get; set; }
        public string BuyerReferenceNumber { get; set; }
        public string PaymentID { get; set; }
        /// <summary>
        /// BalanceDue, Subtotal, Freight, TotalTax and TotalAmount are decimals, while
        /// FreightTaxRate is a double; the serializer writes each as it stands and nothing here
        /// rounds them.
        /// </summary>
        public decimal BalanceDue { get; set; }
        public DateTime DueDate { get; set; }
        public bool IsTaxInclusive { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Freight { get; set; }
        public string FreightTaxCode { get; set; }
        public double FreightTaxRate { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalAmount { get; set; }
        public string Comment { get; set; }
        public string Currency { get; set; }
        public SellerDetails SellerDetails { get; set; }
        public BuyerDetails BuyerDetails { get; set; }
        public IEnumerable<IEInvoiceLine> Lines { get; set; }
        public IEnumerable<IEInvoiceAttachment> Attachments { get; set; }

        public string ToJson()
        {
            // The IsoDateTimeConverter with format "yyyy-MM-dd" makes InvoiceDate and DueDate
            // serialize as year-month-day with no time part; all other properties, nested objects
            // included, use Newtonsoft defaults.
            return JsonConvert.SerializeObject(this, new IsoDateTimeConverter
            {
                DateTimeFormat = "yyyy-MM-dd"
            });
        }
    }

    public class SellerDetails
    {
        public Guid ID { get; set; }
        public string BusinessName { get; set; }
        public string TradingName { get; set; }
        public string ABN { get; set; }
        public string ABNBranch { get; set; }
        public string NZBN { get; set; }
        public string GSTIRNumber { get; set; }
        public BankAccountDetails BankAccountDetails { get; set; }
        public Address Address { get; set; }
    }

    public class BankAccountDetails
    {
        public string BankAccountName { get; set; }
        public string BankAccountBSB { get; set; }
        public string BankAccountNumber { get; set; }
    }

    public class Address
    {
        /// <summary>
        /// Null or empty input leaves every property null.
        /// </summary>
        public Address(string address)
        {
            if (string.IsNullOrEmpty(address)) return;

            // Splitting on both '\r' and '\n' with empty entries removed means "\r\n" line endings
            // do not create blank lines. For "1 Main St,\r\nSydney,\r\nNSW,2000" Street is "1 Main
            // St", City is "Sydney", State is "NSW" and PostCode is "2000"; lines after the third
            // are ignored.
            var splittedAddress = address.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (splittedAddress.Length > 0)
            {
                // Trim(',') strips only leading and trailing commas, not spaces.
                Street = splittedAddress[0].Trim(',');
            }

            if (splittedAddress.Length > 1)
            {
                City = splittedAddress[1].Trim(',');
            }

            if (splittedAddress.Length > 2)
            {
                // The third line is split on commas, and neither part is trimmed: "NSW, 2000"
                // gives PostCode " 2000". Country, EmailAddress and PhoneNumber are never set by
                // this constructor.
                var stateAndPostCode = splittedAddress[2].Split(',');
                if (stateAndPostCode.Length > 0)
                {
                    State = stateAndPostCode[0];
                }

                if (stateAndPostCode.Length > 1)
                {
                    PostCode = stateAndPostCode[1];
                }
            }
        }

        /// <summary>
        /// A null IAddress leaves every property null; otherwise the fields are copied one to one,
        /// with PostalCode, Email and Phone01 going to PostCode, EmailAddress and PhoneNumber.
        /// </summary>
        public Address(IAddress address)
        {
            if (address == null) return;

            Street = address.Street;
            City = address.City;
            State = address.State;
            Country = address.Country;
            PostCode = address.PostalCode;
            EmailAddress = address.Email;
            PhoneNumber = address.Phone01;
        }

        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class BuyerDetails
    {
        public Guid UID { get; set; }
        public string BusinessName { get; set; }
        public string ABN { get; set; }
        public string ABNBranch { get; set; }
        public string NZBN { get; set; }
        public string GSTIRNumber { get; set; }
        public Address Address { get; set; }
    }

    public class EInvoiceLine : IEInvoiceLine
    {
        public string Description { get; set; }
        public string UnitOfMeasure { get; set; }
        /// <summary>
        /// UnitCount, both unit prices and DiscountPercent are nullable and serialize as JSON null
        /// when unset, while Total and TaxRate always carry a value.
        /// </summary>
        public decimal? UnitCount { get; set; }
        public decimal? UnitPriceExGST { get; set; }
        public decimal? UnitPriceIncGST { get; set; }
        public string TaxCode { get; set; }
        public double TaxRate { get; set; }
        public decimal? DiscountPercent { get; set; }
        public decimal Total { get; set; }
    }

    public class EInvoiceAttachment : IEInvoiceAttachment
    {
        public string DocumentName { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// Holds the file content already Base64-encoded as a string; nothing in this class encodes
        /// or decodes it.
        /// </summary>
        public string Base64EncodedDocument { get; set; }
    }
}
