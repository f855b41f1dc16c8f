/*
 * Describes one '@'-delimited payment record for a Citibank file. Each field is one column in the
 * order it is declared, and its attributes set its length limit, date format and validation.
 * Public fields carry the data for each payment. Private fields are set here and nothing in the
 * class changes them, so every record carries the same country, currency, blank optional columns
 * and trailing filler.
 */
using System;
using System.Linq;

using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API;


namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    [DelimitedRecord("@")] //no fixed length. Bank just specifies max fields.
    class CitibankTransactionLine : IFileRecord
    {
        //Delimited (@) Fields         
        
        [FieldMaxLength(3)]
        [ValidateNotEmpty]
        public string TransactionCode;

        [FieldMaxLength(10)]
        public string DebitAccountNumber;

        /// <summary>
        /// Private, set here and never assigned again in the class, so every record reports the
        /// debit account country as "NZ".
        /// </summary>
        [FieldMaxLength(2)]
        [ValidateNotEmpty]
        private string DebitAccountCountryCode = "NZ"; // always NZ

        /// <summary>
        /// The range 0 to 999999999999.99 allows twelve integer digits and two decimals, which is
        /// 15 characters with the point. A negative amount is out of range and is reported with the
        /// Decimal15Point2FirstInvalid code.
        /// </summary>
        [FieldMaxLength(15)]
        [ValidateNotEmpty]
        [ValidateRange(0, 999999999999.99, ValidationCodes.Decimal15Point2FirstInvalid)]
        public decimal Amount;

        /// <summary>
        /// Written as year, month and day with no separators, which is eight characters inside the
        /// 10 allowed.
        /// </summary>
        [FieldMaxLength(10)]
        [FieldFormat("yyyyMMdd")]
        public DateTime ValueDate;

        [FieldMaxLength(3)]
        private string PaymentCurrency = "NZD"; // only NZD allowed. 

        [FieldMaxLength(4)]
        private string BranchCode = ""; // always blank

        /// <summary>
        /// Unlike the columns around it, this one has a fixed width of 35, so its size is exact
        /// rather than a maximum.
        /// </summary>
        [FieldFixedLength(35)]
        public string BeneficiaryPaymentDetails;
        
        //optional fields. leave blank
        [FieldMaxLength(15)]
        private string TransactionReferenceNumber = ""; // (Unused)

        [FieldMaxLength(16)]
        private string PreFormatGroupCode = ""; // (Unused)

        [FieldMaxLength(35)]
        private string PreFormatCode = ""; // (Unused)

        [FieldMaxLength(1)]
        private string ConfidentialIndicator = ""; // (Unused)

        [FieldMaxLength(6)]
        private string OrderingPartyType = ""; // (Unused)

        [FieldMaxLength(34)]
        private string OrderingPartyID = ""; // (Unused)

        /// <summary>
        /// Starts as an empty string rather than null, so a caller that never sets the ordering
        /// party still has an empty column.
        /// </summary>
        [FieldMaxLength(35)]
        public string OrderingPartyName = ""; // Name of the person or company to whom the payment is from

        [FieldMaxLength(35)]
        private string OrderingPartyAddress1 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string OrderingPartyAddress2 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string OrderingPartyAddress3 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string OrderingPartyRoutingMethod = ""; // (Unused)

        [FieldMaxLength(11)]
        private string OrderingPartyRoutingCode = ""; // (Unused)

        [FieldMaxLength(70)]
        public string BeneficiaryName = ""; // Name of Person/Entity to whom the payment is made

        [FieldMaxLength(35)]
        private string BeneficiaryAddress1 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryAddress2 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryAddress3 = ""; // (Unused)

        [FieldMaxLength(6)]
        private string BeneficiaryAccountorOtherIDType = ""; // (Unused)

        /// <summary>
        /// Required and limited to 10 characters. Because it defaults to an empty string,
        /// validation flags any record where the caller never assigns it.
        /// </summary>
        [FieldMaxLength(10)]
        [ValidateNotEmpty]
        public string BeneficiaryAccountNumberorOtherID = "";

        [FieldMaxLength(35)]
        private string BeneficiaryReference = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryBankName = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryBankAddress1 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryBankAddress2 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryBankAddress3 = ""; // (Unused)

        [FieldMaxLength(35)]
        private string BeneficiaryBankRoutingMethod = ""; // (Unused)

        /// <summary>
        /// Required, with the same empty default, so the beneficiary bank routing code must be
        /// supplied and fit in six characters.
        /// </summary>
        [FieldMaxLength(6)]
        [ValidateNotEmpty]
        public string BeneficiaryBankRoutingCode = "";

        [FieldMaxLength(6)]
        private string BeneficiaryBankAccountorOtherIDType = ""; // (Unused)

        [FieldMaxLength(34)]
        private string BeneficiaryBankAccount = ""; // (Unused)

        [FieldMaxLength(10)]
        private string BeneficiaryBankAdviceType = ""; // (Unused)

        /// <summary>
        /// Trailing filler of 76 characters, padded with '@', the same character as the record
        /// delimiter.
        /// </summary>
        [FieldFixedLength(76)]
        [FieldAlign(AlignMode.Left, '@')]
        private string NotUsed = "";
    }
}
