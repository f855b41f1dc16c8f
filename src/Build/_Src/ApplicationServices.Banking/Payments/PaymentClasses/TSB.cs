/*
 * Writes a fixed-width payment file of one A0 header record, one D0 record per payment line and
 * one T control record. Each record is a typed class whose attributes set field widths and
 * formats, and TSB hands each one to a FixedWidthWriter. ValidateHeader and ValidateLine run a
 * FileRecordValidator over the same records that GetHeader and GetLine build for writing.
 * WriteLine adds to _hash as it goes and WriteFooter reads it, so every line must be written
 * before the footer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    /// <summary>
    /// The declared widths add up to 160 characters, as do those of the D0 and T records below; the
    /// private fields are constants written into every header.
    /// </summary>
    [FixedLengthRecord]
    internal class TSBHeaderLine : IFileRecord
    {
        [FieldFixedLength(2)]
        private string RecordType = "A0";
        [FieldFixedLength(6)]
        [FieldFormat("ddMMyy")]
        public DateTime DueDate;
        /// <summary>
        /// Built by GetHeader from the four account parts; the validator rejects any value that
        /// does not come out at exactly 18 characters.
        /// </summary>
        [FieldFixedLength(18)]
        [ValidateFixedLength(18)]
        public string SubscribersAcctNo;
        [FieldFixedLength(4)]
        private string Spare1 = "0000";
        [FieldFixedLength(4)]
        private string Spare2 = "0000";
        [FieldFixedLength(123)]
        private string Blank1 = " ";
        /// <summary>
        /// Set only in WriteHeader from the due date; day plus month plus two-digit year is at most
        /// 31 + 12 + 99 = 142, so three digits always hold it.
        /// </summary>
        [FieldFixedLength(3)]
        [FieldFormat("D3")]
        public int HashTotal;
    }

    [FixedLengthRecord]
    internal class TSBTransactionLine : IFileRecord
    {
        [FieldFixedLength(2)]
        private string RecordType = "D0";
        [FieldFixedLength(18)]
        [ValidateFixedLength(18)]
        public string AccountNumber;
        /// <summary>
        /// Whole cents from GetLine; the range check caps it at eleven digits, the most the D11
        /// field holds.
        /// </summary>
        [FieldMaxLength(11)]
        [FieldFormat("D11")]
        [ValidateRange(0, 99999999999, ValidationCodes._4464_Amount_must_be_a_whole_number_of_cents_between_0_00_and)]
        public long AmountInCents;
        [FieldFixedLength(6)]
        private string Spare1 = "000000";
        [FieldFixedLength(20)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyName;
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyParticulars;
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyAnalysisCode;
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyReference;
        [FieldFixedLength(14)]
        private string Blanks1 = " ";
        [FieldFixedLength(1)]
        private string Spare2 = "0";
        [FieldFixedLength(20)]
        [FieldAlign(AlignMode.Left)]
        public string SubscribersName;
        [FieldFixedLength(18)]
        private string Blanks2 = " ";
        [FieldFixedLength(1)]
        private string Status = "N";
        [FieldFixedLength(13)]
        private string Blanks3 = " ";
    }

    [FixedLengthRecord]
    internal class TSBControlLine : IFileRecord
    {
        [FieldFixedLength(1)]
        private string RecordType = "T";
        [FieldMaxLength(4)]
        [FieldFormat("D4")]
        public int NumberOfTransactions;
        [FieldMaxLength(11)]
        [FieldFormat("D11")]
        [ValidateRange(0, 99999999999, ValidationCodes._4464_Amount_must_be_a_whole_number_of_cents_between_0_00_and)]
        public long BatchTotalAmountInCents;
        /// <summary>
        /// Sum of one digit per written line, added up by WriteLine, right-aligned and zero-padded
        /// to four places, so 37 is written as 0037.
        /// </summary>
        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        public decimal Hash;
        [FieldFixedLength(140)]
        private string Blanks1 = " ";
    }

    internal class TSB : PaymentFileFormat
    {
        private readonly FileFormats.FixedWidthWriter<TSBHeaderLine> _headWriter;
        private readonly FileFormats.FixedWidthWriter<TSBTransactionLine> _lineWriter;
        private readonly FileFormats.FixedWidthWriter<TSBControlLine> _controlWriter;

        private readonly FileRecordValidator<TSBHeaderLine> _headerValidator;
        private readonly FileRecordValidator<TSBTransactionLine> _lineValidator;
        /// <summary>
        /// Running digit total over the WriteLine calls on this instance; it starts at zero and is
        /// only ever added to.
        /// </summary>
        private decimal _hash;

        public TSB(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _headWriter = new FileFormats.FixedWidthWriter<TSBHeaderLine>();
            _lineWriter = new FileFormats.FixedWidthWriter<TSBTransactionLine>();
            _controlWriter = new FileFormats.FixedWidthWriter<TSBControlLine>();

            _headerValidator = new FileRecordValidator<TSBHeaderLine>();
            _lineValidator = new FileRecordValidator<TSBTransactionLine>();
        }

        protected TSBHeaderLine GetHeader()
        {
            string spareBlank1;
            string spareBlank2;
            string bankNo;
            string acctNo;

            // The four out values are taken in the same order in which Westpac's GetLine receives
            // bank code, branch, account and suffix.
            Utility.SplitNZBankAccount(_bankDetails.BankAccountNumber, out spareBlank1, out spareBlank2, out bankNo, out acctNo);

            // Parts 12, 3456, 1234567 and 2 give 12 + 3456 + 0 + 1234567 + 0 + 002 =
            // 123456012345670002, the 18 characters the header validator asks for.
            var nextPaymentRunDateDetails = new TSBHeaderLine
            {
                DueDate = _bankDetails.DateBankProcessing,
                SubscribersAcctNo = spareBlank1 + spareBlank2 + "0" + bankNo + "0" + acctNo.PadLeft(3, '0')
            };

            return nextPaymentRunDateDetails;
        }

        protected override void WriteHeader()
        {
            var header = GetHeader();

            // Computed here rather than in GetHeader, so ValidateHeader checks a header whose
            // HashTotal is still zero; ToString("yy") supplies the two-digit year that is added.
            header.HashTotal = header.DueDate.Day + header.DueDate.Month + int.Parse(header.DueDate.ToString("yy"));

            _headWriter.WriteLine(_writer, header);
        }

        public override List<API.Core.Validation.IValidationResult> ValidateHeader()
        {
            return _headerValidator.Validate(GetHeader());
        }

        protected TSBTransactionLine GetLine(IBankPaymentLine line)
        {
            string spareBlank1;
            string spareBlank2;
            string bankNo;
            string acctNo;

            Utility.SplitNZBankAccount(line.BankAccountNumber, out spareBlank1, out spareBlank2, out bankNo, out acctNo);

            // Shared by ValidateLine and WriteLine, so the record that is checked is the one that
            // is written; the cast to long drops any fraction of a cent, so 12.345 becomes 1234,
            // and the name is padded then cut to exactly 20 characters.
            return new TSBTransactionLine
            {
                AccountNumber = spareBlank1 + spareBlank2 + "0" + bankNo + "0" + acctNo.PadLeft(3, '0'),
                AmountInCents = (long)(line.Amount.Value * 100),
                OtherPartyName = line.BankAccountName.PadRight(20, ' ').Substring(0, 20),
                OtherPartyParticulars = line.Particulars,
                OtherPartyAnalysisCode = line.Code,
                OtherPartyReference = line.Reference,
                SubscribersName = _bankDetails.BankAccountName.PadRight(20, ' ').Substring(0, 20)
            };
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            string spareBlank1;
            string spareBlank2;
            string bankNo;
            string acctNo;

            Utility.SplitNZBankAccount(line.BankAccountNumber, out spareBlank1, out spareBlank2, out bankNo, out acctNo);

            _lineWriter.WriteLine(_writer, GetLine(line));

            // The account is split again only to read its third part, whose last digit is added
            // after the record is written; a third part of 1234567 adds 7, and an empty third part
            // makes Substring throw.
            _hash += decimal.Parse(bankNo.Substring(bankNo.Length - 1));
        }

        public override List<API.Core.Validation.IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        protected override void WriteFooter()
        {
            // Count and total come from the base class; Total is turned into cents by truncation
            // as in GetLine, and Hash carries the digit sum that WriteLine built up.
            _controlWriter.WriteLine(_writer, new TSBControlLine
            {
                NumberOfTransactions = LinesCount,
                BatchTotalAmountInCents = (long)(Total * 100),
                Hash = _hash
            });
        }
    }
}
