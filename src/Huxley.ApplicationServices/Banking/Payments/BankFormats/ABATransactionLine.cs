/*
 * Defines the ABA transaction record as a 120-character fixed-width line, built for each payment
 * and for the optional self-balancing entry by ABA. Account numbers go through a regex that
 * deletes every character that is not a digit or a space before they are padded. The amount
 * follows the same zero-padded, ten-digit rule as the total record. The constant fields hold the
 * record type, a blank indicator and a zero-filled tax field.
 */
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    using FileFormats = VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
    using AlignMode = VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats.AlignMode;

    [FileFormats.FixedLengthRecord]
    internal class ABATransactionLine : FileFormats.IFileRecord
    {
        [FileFormats.FieldFixedLength(1)]
        string RecordType = "1";

        /// <summary>
        /// No alignment is set, so shorter values fall to the centring branch in FileField. The
        /// dashed seven-character BSB from FormatBSBNumber fills the width exactly.
        /// </summary>
        [FileFormats.FieldFixedLength(7)]
        public string PayeeBSB;

        [FileFormats.FieldFixedLength(1)]
        string Indicator = " ";

        /// <summary>
        /// The filter removes every character except digits and spaces, so "12-345 678" becomes
        /// "12345 678". The result is then right-aligned to nine characters with spaces.
        /// </summary>
        [FileFormats.FieldFixedLength(9)]
        [FileFormats.FieldAlign(AlignMode.Right)]
        [FileFormats.FieldRegexFilter("[^\\d ]*")]
        public string PayeeBankAccountNumber;

        /// <summary>
        /// "D2" pads single-digit codes, so 5 would be written as "05". The two-digit codes used by
        /// ABA pass through unchanged.
        /// </summary>
        [FileFormats.FieldFixedLength(2)]
        [FileFormats.FieldFormat("D2")]
        public int TransactionCode;

        [FileFormats.FieldFixedLength(10)]
        [FileFormats.FieldFormat("D")]
        [FileFormats.FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 9999999999, ValidationCodes.AmountMustPositive)]
        public long AmountInCents;

        /// <summary>
        /// The payee name is left-aligned and space-padded. Names longer than 32 characters are cut
        /// to their first 32.
        /// </summary>
        [FileFormats.FieldFixedLength(32)]
        [FileFormats.FieldAlign(AlignMode.Left)]
        public string PayeeBankAccountName;

        [FileFormats.FieldFixedLength(18)]
        [FileFormats.FieldAlign(AlignMode.Left)]
        public string LodgmentReference;

        [FileFormats.FieldFixedLength(7)]
        public string PayerBSB;

        [FileFormats.FieldFixedLength(9)]
        [FileFormats.FieldAlign(AlignMode.Right)]
        [FileFormats.FieldRegexFilter("[^\\d ]*")]
        public string PayerBankAccountNumber;

        [FileFormats.FieldFixedLength(16)]
        [FileFormats.FieldAlign(AlignMode.Left)]
        public string Remitter;

        /// <summary>
        /// "0" right-aligned with '0' padding always becomes "00000000".
        /// </summary>
        [FileFormats.FieldFixedLength(8)]
        [FileFormats.FieldAlign(AlignMode.Right, '0')]
        string Tax = "0";
    }
}
