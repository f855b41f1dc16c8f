/*
 * Builds an HSBC bulk payment file from three kinds of 120-character record: a header, one detail
 * record per payment and a closing control record. Unlike the batch format, the header and each
 * detail line are written to the stream as soon as they are requested. WriteLine also adds the
 * account part of each payee's NZ account number to a running hash. WriteFooter reduces that hash
 * to its last four digits and writes it with the total in cents and the line count. ValidateHeader
 * and ValidateLine build records only for checking and leave the hash unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using VALNEVIK.Huxley.ApplicationServices.Banking.Payments;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    internal class HSBCBulkPayments : PaymentFileFormat
    {
        FixedWidthWriter<HSBCBulkPaymentsHeaderLine> _headWriter = new FixedWidthWriter<HSBCBulkPaymentsHeaderLine>();
        FixedWidthWriter<HSBCBulkPaymentsTransactionLine> _lineWriter = new FixedWidthWriter<HSBCBulkPaymentsTransactionLine>();
        FixedWidthWriter<HSBCBulkPaymentsControlLine> _controlWriter = new FixedWidthWriter<HSBCBulkPaymentsControlLine>();
        FileRecordValidator<HSBCBulkPaymentsHeaderLine> _headerValidator = new FileRecordValidator<HSBCBulkPaymentsHeaderLine>();
        FileRecordValidator<HSBCBulkPaymentsTransactionLine> _lineValidator = new FileRecordValidator<HSBCBulkPaymentsTransactionLine>();
        /// <summary>
        /// Sum of the numeric account parts of every written line. It starts at zero, and only
        /// WriteLine changes it.
        /// </summary>
        Int64 _hash;

        public HSBCBulkPayments(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        { }

        /// <summary>
        /// The creation time is built as two-digit hour, minute and second with no separators. For
        /// example, 9:05:07 becomes "090507", which fills the 6-character column exactly.
        /// </summary>
        protected HSBCBulkPaymentsHeaderLine GetHeader()
        {
            return new HSBCBulkPaymentsHeaderLine
            {
                BatchDueDate = _bankDetails.DateBankProcessing,
                BatchCreationDate = _bankDetails.DateSystemProcessing,
                BatchCreationTime = _bankDetails.DateSystemProcessing.Hour.ToString().PadLeft(2, '0')
                + _bankDetails.DateSystemProcessing.Minute.ToString().PadLeft(2, '0')
                + _bankDetails.DateSystemProcessing.Second.ToString().PadLeft(2, '0'),
                SubscribersAcctNo = _bankDetails.AccountParticulars
            };
        }

        protected override void WriteHeader()
        {
            _headWriter.WriteLine(_writer, GetHeader());
        }        
        
        public override List<IValidationResult> ValidateHeader()
        {
            return _headerValidator.Validate(GetHeader());
        }
        /// <summary>
        /// AmountInCents is the amount times 100, cast to long, which drops any fraction of a cent
        /// toward zero. For example, 12.345 becomes 1234.5 and then 1234.
        /// </summary>
        protected HSBCBulkPaymentsTransactionLine GetLine(IBankPaymentLine line)
        {
            return new HSBCBulkPaymentsTransactionLine
            {
                OtherPartyName = line.BankAccountName,
                AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber),
                TransactionCode = Utility.GetNZTransactionType(line.Type),
                AmountInCents = (long)(line.Amount.Value * 100),
                OtherPartyParticulars = line.Particulars,
                OtherPartyReference = line.Reference,
                OtherPartyAnalysisCode = line.Code
            };            
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
            string bankPart, branchPart, accPart, suffixPart;
            Utility.SplitNZBankAccount(line.BankAccountNumber, out bankPart, out branchPart, out accPart, out suffixPart);
            // Int64.Parse throws if the account part is not a plain number, so a malformed account
            // number fails here, after its detail line has already been written.
            _hash += Int64.Parse(accPart);
        }

        /// <summary>
        /// Checks a detail record without writing it or adding to the hash.
        /// </summary>
        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        protected override void WriteFooter()
        {
            // padding can fail if string is longer. if this happens trim.
            var hashString = _hash.ToString();
            // Keeps at most the last four characters of the hash. For example, 1234567 + 7654321 =
            // 8888888 gives "8888", while a hash of 12 starts at 0 and stays "12".
            var hashStart = Math.Max(0, hashString.Length - 4);
            // The control record uses Total and LinesCount from the base class rather than values
            // counted here.
            _controlWriter.WriteLine(_writer
                , new HSBCBulkPaymentsControlLine
                {
                    Hash = hashString.Substring(hashStart), // last four digits
                    BatchTotalAmountInCents = (long)(Total * 100),
                    NumberOfTransactions = LinesCount
                });
        }   
    }

    /// <summary>
    /// Header fields add up to 120 characters: 1+8+1+8+6+2+4+12+3+75.
    /// </summary>
    [FixedLengthRecord]
    class HSBCBulkPaymentsHeaderLine : IFileRecord
    {
        [FieldFixedLength(1)]
        private string RecordType = "H";

        [FieldFixedLength(8)]
        [FieldFormat("yyyyMMdd")]
        public DateTime BatchDueDate;

        [FieldFixedLength(1)]
        private string Filler1 = " ";

        [FieldFixedLength(8)]
        [FieldFormat("yyyyMMdd")]
        public DateTime BatchCreationDate;

        [FieldFixedLength(6)]
        public string BatchCreationTime;

        [FieldFixedLength(2)]
        private string Country = "NZ";

        [FieldFixedLength(4)]
        private string Institution = "HSBC";

        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string SubscribersAcctNo = "";

        [FieldFixedLength(3)]
        private string PaymentSet = "EDI";

        [FieldFixedLength(75)]
        private string Filler2 = " ";
    }

    /// <summary>
    /// Detail fields add up to 120 characters: 1+35+16+1+2+3+15+11+12+12+12.
    /// </summary>
    [FixedLengthRecord]
    class HSBCBulkPaymentsTransactionLine : IFileRecord
    {
        [FieldFixedLength(1)]
        private string RecordType = "D";

        [FieldFixedLength(35)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyName;

        [FieldFixedLength(16)]
        [FieldAlign(AlignMode.Left)]
        public string AccountNumber;

        [FieldFixedLength(1)]
        private string Filler1 = " ";

        /// <summary>
        /// The "D2" format writes the code as two digits, so 0 becomes "00".
        /// </summary>
        [FieldFixedLength(2)]
        [FieldFormat("D2")]
        public Int32 TransactionCode;

        [FieldFixedLength(3)]
        private string Filler2 = " ";

        /// <summary>
        /// The 15-digit range matches the width, so the largest amount allowed is 999999999999999
        /// cents.
        /// </summary>
        [FieldFixedLength(15)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 999999999999999, ValidationCodes.Input0Greater999999999999999)]
        public Int64 AmountInCents;

        [FieldFixedLength(11)]
        private string Filler3 = " ";

        [FieldFixedLength(12)]
        public string OtherPartyParticulars;

        [FieldFixedLength(12)]
        public string OtherPartyAnalysisCode;

        [FieldFixedLength(12)]
        public string OtherPartyReference;
    }

    /// <summary>
    /// Control fields add up to 120 characters: 1+96+4+15+4.
    /// </summary>
    [FixedLengthRecord]
    class HSBCBulkPaymentsControlLine : IFileRecord
    {
        [FieldFixedLength(1)]
        private string RecordType = "T";

        [FieldFixedLength(96)]
        private string Filler = " ";

        /// <summary>
        /// Right-aligned and zero-filled, so a trimmed hash of "12" is written as "0012".
        /// </summary>
        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        public string Hash;

        [FieldFixedLength(15)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 999999999999999, ValidationCodes.Input0Greater999999999999999)]
        public Int64 BatchTotalAmountInCents;

        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        public Int32 NumberOfTransactions;
    }
}
