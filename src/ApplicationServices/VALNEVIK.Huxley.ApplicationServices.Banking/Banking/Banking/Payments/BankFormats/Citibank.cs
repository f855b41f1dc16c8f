/*
 * Writes a Citibank-style comma-delimited file made only of transaction lines; the header and
 * footer write nothing, and each payment is written as soon as WriteLine is called. GetLine splits
 * the payee's NZ account into bank, branch, account and suffix, and rebuilds them into Citibank's
 * routing code and account fields. It also maps the payment type to a three-letter Citibank code.
 * CitibankFieldFormatHelper builds the composed text fields and treats null parts as empty.
 */
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.IDomain.Banking;
using System.Collections.Generic;
using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    internal class Citibank : PaymentFileFormat
    {
        private DelimitedWriter<CitibankTransactionLine> _lineWriter;

        private FileRecordValidator<CitibankTransactionLine> _lineValidator;

        public Citibank(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _lineWriter = new DelimitedWriter<CitibankTransactionLine>();

            _lineValidator = new FileRecordValidator<CitibankTransactionLine>();
        }

        protected override void WriteHeader()
        {
        }

        protected CitibankTransactionLine GetLine(IBankPaymentLine line)
        {
            // The split parts are recombined below, so a suffix of 25 is sent as 025 after the
            // account digits.
            Utility.SplitNZBankAccount(line.BankAccountNumber, out string bankId, out string branchId, out string accountId, out string accountSuffix);

            return new CitibankTransactionLine
            {
                TransactionCode = GetTransactionType(line.Type),
                DebitAccountNumber = _bankDetails.AccountReference, // Account reference of company being paid company from
                Amount = line.Amount.Value,
                ValueDate = _bankDetails.DateBankProcessing,
                BeneficiaryName = line.BankAccountName,
                BeneficiaryAccountNumberorOtherID = accountId + accountSuffix.PadLeft(3, '0'), // Citibank won't accept a 2 digit Account Suffix
                BeneficiaryBankRoutingCode = bankId + branchId, // Instructed to send bank + branch
                BeneficiaryPaymentDetails = line.BeneficiaryPaymentDetails(), // i.e. Remittance part of line
                OrderingPartyName = _bankDetails.OrderingPartyName(), // Name of company being paid company from
            };
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
        }

        public override List<API.Core.Validation.IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        protected override void WriteFooter()
        {
        }

        /// <summary>
        /// SpendMoney and PayBills share PDC, and any type not listed also falls back to PDC.
        /// </summary>
        public static string GetTransactionType(PaymentTransactionType type)
        {
            switch (type)
            {
                case PaymentTransactionType.SpendMoney:
                case PaymentTransactionType.PayBills:
                    return "PDC";

                case PaymentTransactionType.PayLiability:
                    return "CHU";

                case PaymentTransactionType.PayEmployees:
                    return "NPR";

                default:
                    return "PDC";
            }
        }
    }

    internal static class CitibankFieldFormatHelper
    {
        /// <summary>
        /// Particulars and code are joined with no separator, so ABC and 123 become ABC123.
        /// </summary>
        public static string OrderingPartyName(this IBankPaymentDetails input)
        {
            return input.AccountParticulars.ValueOrEmpty() + input.AccountCode.ValueOrEmpty();
        }

        public static string BeneficiaryPaymentDetails(this IBankPaymentLine line)
        {
            // Citibank defines this field with the footnote [12,12,11], so format this field with first 12 chars as particulars, second 12 as code and last 11 as reference
            return FixedLengthField(line.Particulars.ValueOrEmpty(), 12) + FixedLengthField(line.Code.ValueOrEmpty(), 12) + FixedLengthField(line.Reference.ValueOrEmpty(), 11);
        }

        /// <summary>
        /// PadLeft right-aligns short values with leading padding, and Substring keeps the first
        /// totalWidth characters of long ones. INV1 at width 12 becomes eight spaces then INV1, and
        /// a 15-character value keeps its first 12. Each call returns exactly totalWidth
        /// characters, so the composed remittance is always 35 characters.
        /// </summary>
        private static string FixedLengthField(this string input, int totalWidth, char paddingChar = ' ')
        {
            return input.PadLeft(totalWidth, paddingChar).Substring(0, totalWidth);
        }

        /// <summary>
        /// Turns null into an empty string so that padding and concatenation in this helper never
        /// receive null.
        /// </summary>
        private static string ValueOrEmpty(this string input) => input ?? string.Empty;
    }
}
