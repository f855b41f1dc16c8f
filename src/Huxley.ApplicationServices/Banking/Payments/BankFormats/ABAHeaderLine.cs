/*
 * Defines the opening ABA header record as a 120-character fixed-width line. The private fields
 * hold constant text, and the four public fields are filled from the bank details by
 * ABA.GetHeader. Text fields are left-aligned and space-padded, and any value longer than its
 * width is cut from the right.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    using FileFormats = VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;

    [FileFormats.FixedLengthRecord]
    internal class ABAHeaderLine : FileFormats.IFileRecord
    {
        [FileFormats.FieldFixedLength(1)]
        string RecordType = "0";

        [FileFormats.FieldFixedLength(17)]
        string Spacer = " ";

        [FileFormats.FieldFixedLength(2)]
        string Reel = "01";

        [FileFormats.FieldFixedLength(3)]
        [FileFormats.FieldAlign(FileFormats.AlignMode.Left)]
        public string BankCode;

        [FileFormats.FieldFixedLength(7)]
        string Spacer2 = " ";

        [FileFormats.FieldFixedLength(26)]
        [FileFormats.FieldAlign(FileFormats.AlignMode.Left)]
        public string BankAccountName;

        /// <summary>
        /// Right alignment with '0' padding turns "1234" into "001234". A value longer than six
        /// characters keeps only its first six.
        /// </summary>
        [FileFormats.FieldFixedLength(6)]
        [FileFormats.FieldAlign(FileFormats.AlignMode.Right, '0')]
        public string DirectEntryId;

        [FileFormats.FieldFixedLength(12)]
        [FileFormats.FieldAlign(FileFormats.AlignMode.Left)]
        string Description = "PAYMENT";

        /// <summary>
        /// DateTime has a ToString(string) overload, so the "ddMMyy" pattern is applied and gives
        /// two digits each for day, month and year. That exactly fills the six-character width.
        /// </summary>
        [FileFormats.FieldFixedLength(6)]
        [FileFormats.FieldFormat("ddMMyy")]
        public DateTime ProcessingDate;

        [FileFormats.FieldFixedLength(40)]
        string Spacer3 = " ";
    }
}
