/*
 * Writes an ANZ-style comma-delimited payment batch: a header record, one transaction record per
 * payment, then a control record with the batch total in cents, the transaction count and an
 * 11-digit hash. The bank details and each payment line are mapped onto the record classes at the
 * bottom of the file. The same mapping methods feed both validation and writing, so a record that
 * passes validation is built the same way when written. WriteLine adds to the hash in _hash and
 * only WriteFooter reads it, so the control record reflects just the lines written before the
 * footer.
 */
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.IDomain.Banking;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    internal class ANZ : PaymentFileFormat
    {
        /// <summary>
        /// One writer per record shape, because each record class is its own comma-delimited
        /// layout.
        /// </summary>
        private DelimitedWriter<ANZHeaderLine> _headWriter;
        private DelimitedWriter<ANZTransactionLine> _lineWriter;
        private DelimitedWriter<ANZControlLine> _controlWriter;

        private FileRecordValidator<ANZHeaderLine> _headerValidator;
        private FileRecordValidator<ANZTransactionLine> _lineValidator;

        /// <summary>
        /// Running sum of GetBranchAndAccount for every written line. Lines that are only validated
        /// do not add to it.
        /// </summary>
        private decimal _hash;

        public ANZ(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _headWriter = new DelimitedWriter<ANZHeaderLine>();
            _lineWriter = new DelimitedWriter<ANZTransactionLine>();
            _controlWriter = new DelimitedWriter<ANZControlLine>();

            _headerValidator = new FileRecordValidator<ANZHeaderLine>();
            _lineValidator = new FileRecordValidator<ANZTransactionLine>();
        }

        /// <summary>
        /// Builds a fresh header on each call from the bank details; every other header field keeps
        /// its record default.
        /// </summary>
        protected ANZHeaderLine GetHeader()
        {
            return new ANZHeaderLine
            {
                BatchDueDate = _bankDetails.DateBankProcessing,
                BatchCreationDate = _bankDetails.DateSystemProcessing,
            };
        }

        public override List<API.Core.Validation.IValidationResult> ValidateHeader()
        {
            return _headerValidator.Validate(GetHeader());
        }

        protected override void WriteHeader()
        {
            _headWriter.WriteLine(_writer, GetHeader());
        }

        /// <summary>
        /// The cast to long after multiplying by 100 drops any fraction of a cent, so 12.345
        /// becomes 1234. The alpha reference is always written empty.
        /// </summary>
        protected ANZTransactionLine GetLine(IBankPaymentLine line)
        {
            return new ANZTransactionLine
            {
                AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber),
                TransactionCode = Utility.GetNZTransactionType(line.Type),
                AmountInCents = (long)(line.Amount.Value * 100),
                OtherPartyName = line.BankAccountName,
                OtherPartyReference = line.Reference,
                OtherPartyAnalysisCode = line.Code,
                OtherPartyAlphaReference = "",
                OtherPartyParticulars = line.Particulars,
                SubscribersName = _bankDetails.BankAccountName,
                SubscribersAnalysisCode = _bankDetails.EventCode,
                SubscribersReference = _bankDetails.EventReference,
                SubscribersParticulars = _bankDetails.EventParticulars,
            };
        }

        public override List<API.Core.Validation.IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        /// <summary>
        /// The hash uses the payee's raw account number, not the padded AccountNumber written in
        /// the record.
        /// </summary>
        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
            _hash += Utility.GetBranchAndAccount(line.BankAccountNumber);
        }

        /// <summary>
        /// Only the last 11 characters of the hash's text are kept, so a sum of 123456789012345
        /// becomes 56789012345. Math.Max keeps shorter sums whole, and the Hash field format then
        /// zero-fills them, so 4512 is written as 00000004512.
        /// </summary>
        protected override void WriteFooter()
        {
            _controlWriter.WriteLine(_writer, new ANZControlLine
            {
                BatchTotalAmountInCents = (long)(Total * 100),
                NumberOfTransactions = LinesCount,
                Hash = decimal.Parse(_hash.ToString().Substring(Math.Max(0, _hash.ToString().Length - 11))),
            });
        }
    }

    /// <summary>
    /// The private fields hold fixed values that ANZ never sets; only the two dates come from the
    /// bank details.
    /// </summary>
    [DelimitedRecord(",")]
    internal class ANZHeaderLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private string RecordType = "1";

        [FieldMaxLength(16)]
        private string SubscriberID = "";

        [FieldMaxLength(2)]
        private string BatchNumber = "";

        [FieldMaxLength(4)]
        private string Null = "";

        [FieldMaxLength(15)]
        private string SubscribersAcctNo = "";

        [FieldMaxLength(1)]
        private string BatchType = "";

        [FieldAlign(AlignMode.Left)]
        private string EmptyField = "";

        /// <summary>
        /// new DateTime() is only a placeholder, because GetHeader always overwrites both dates.
        /// </summary>
        [FieldMaxLength(8)]
        [FieldFormat("yyyyMMdd")]
        public DateTime BatchDueDate = new DateTime();

        [FieldMaxLength(8)]
        [FieldFormat("yyyyMMdd")]
        public DateTime BatchCreationDate = new DateTime();
    }

    [DelimitedRecord(",")]
    internal class ANZTransactionLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private string RecordType = "2";

        [FieldMaxLength(16), ValidateLengthRange(15, 16)]
        public string AccountNumber;

        [FieldMaxLength(2)]
        [FieldFormat("D2")]
        public int TransactionCode;

        /// <summary>
        /// The range allows at most eleven digits, matching the field width, and fails negative
        /// amounts.
        /// </summary>
        [FieldMaxLength(11)]
        [FieldFormat("D")]
        [ValidateRange(0, 99999999999, API.ValidationCodes.Field_11_Max_Length_Constraint)]
        public long AmountInCents;

        [FieldMaxLength(20)]
        public string OtherPartyName;

        [FieldMaxLength(12)]
        public string OtherPartyReference;

        [FieldMaxLength(12)]
        public string OtherPartyAnalysisCode;

        [FieldMaxLength(12)]
        public string OtherPartyAlphaReference;

        [FieldMaxLength(12)]
        public string OtherPartyParticulars;

        [FieldMaxLength(20)]
        public string SubscribersName;

        [FieldMaxLength(12)]
        public string SubscribersAnalysisCode;

        [FieldMaxLength(12)]
        public string SubscribersReference;

        [FieldMaxLength(12)]
        public string SubscribersParticulars;
    }

    /// <summary>
    /// Control record that closes the batch. Its totals come from the base class and the hash sum.
    /// </summary>
    [DelimitedRecord(",")]
    internal class ANZControlLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private string RecordType = "3";

        [FieldFormat("D")]
        [ValidateRange(0, 99999999999, API.ValidationCodes.Field_11_Max_Length_Constraint)]
        public long BatchTotalAmountInCents;

        [FieldFormat("D")]
        public int NumberOfTransactions;

        /// <summary>
        /// The eleven-zero pattern pads the trimmed hash on the left to exactly eleven digits.
        /// </summary>
        [FieldFormat("00000000000")]
        public decimal Hash;

    }
}
