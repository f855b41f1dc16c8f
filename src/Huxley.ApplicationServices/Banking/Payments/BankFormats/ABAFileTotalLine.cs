/*
 * Defines the closing ABA total record as a 120-character fixed-width line:
 * 1+7+12+10+10+10+24+6+40. The private fields with initial values are constants written the same
 * way on every file. The public amount and count fields are filled in by ABA.WriteFooter. The
 * range attributes on the amounts are checked by FileRecordValidator when it is run on a record of
 * this type.
 */
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    using FileFormats = VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
    using AlignMode = VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats.AlignMode;

    [FileFormats.FixedLengthRecord]
    class ABAFileTotalLine : FileFormats.IFileRecord
    {
        [FileFormats.FieldFixedLength(1)]
        string RecordType = "7";

        [FileFormats.FieldFixedLength(7)]
        string InstituteTotalBSBNumber = "999-999";

        /// <summary>
        /// A single space padded to the field width gives twelve blanks whatever the alignment,
        /// because the default pad character is a space.
        /// </summary>
        [FileFormats.FieldFixedLength(12)]
        string Spacer = " ";

        /// <summary>
        /// The "D" format with right alignment and '0' padding turns 15025 into "0000015025". The
        /// upper bound of 9999999999 is the largest value that fits the ten digits.
        /// </summary>
        [FileFormats.FieldFixedLength(10)]
        [FileFormats.FieldFormat("D")]
        [FileFormats.FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 9999999999, ValidationCodes.AmountMustPositive)]
        public long FileNetTotalAmountInCents;

        [FileFormats.FieldFixedLength(10)]
        [FileFormats.FieldFormat("D")]
        [FileFormats.FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 9999999999, ValidationCodes.AmountMustPositive)]
        public long FileCreditTotalAmountInCents;

        [FileFormats.FieldFixedLength(10)]
        [FileFormats.FieldFormat("D")]
        [FileFormats.FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 9999999999, ValidationCodes.AmountMustPositive)]
        public long FileDebitTotalAmountInCents;

        [FileFormats.FieldFixedLength(24)]
        string Spacer1 = " ";

        /// <summary>
        /// The line count is zero-padded to six digits, so 4 is written as "000004".
        /// </summary>
        [FileFormats.FieldFixedLength(6)]
        [FileFormats.FieldFormat("D")]
        [FileFormats.FieldAlign(AlignMode.Right, '0')]
        public int FileTransactionLinesCount;

        [FileFormats.FieldFixedLength(40)]
        string Spacer2 = " ";
    }
}
