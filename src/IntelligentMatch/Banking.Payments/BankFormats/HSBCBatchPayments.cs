/*
 * Builds an HSBC batch payment file as one header record followed by one record per payment, all
 * at 135 characters. Nothing is written to the stream until WriteFooter. WriteHeader stores a
 * header, WriteLine numbers each payment and stores it, and WriteFooter sets the final count and
 * amount total on the stored header before writing it and then every stored line. WriteFooter
 * depends on WriteHeader having run first, or it writes the default header, which has no account,
 * description or due date. ValidateHeader and ValidateLine build throwaway records and do not
 * touch the stored state.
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
    // generates "single" batch for HSBC account in one single file.
    internal class HSBCBatchPayments : PaymentFileFormat
    {        
        FixedWidthWriter<HSBCBatchPaymentsHeaderLine> _headWriter = new FixedWidthWriter<HSBCBatchPaymentsHeaderLine>();
        FixedWidthWriter<HSBCBatchPaymentsTransactionLine> _lineWriter = new FixedWidthWriter<HSBCBatchPaymentsTransactionLine>();
        FileRecordValidator<HSBCBatchPaymentsHeaderLine> _headerValidator = new FileRecordValidator<HSBCBatchPaymentsHeaderLine>();
        FileRecordValidator<HSBCBatchPaymentsTransactionLine> _lineValidator = new FileRecordValidator<HSBCBatchPaymentsTransactionLine>();

        /// <summary>
        /// Holds the header between WriteHeader and WriteFooter. Until WriteHeader replaces it, it
        /// is a blank default instance.
        /// </summary>
        HSBCBatchPaymentsHeaderLine _headerTempStorage = new HSBCBatchPaymentsHeaderLine();
        IList<HSBCBatchPaymentsTransactionLine> _linesTempStorage = new List<HSBCBatchPaymentsTransactionLine>();
        /// <summary>
        /// Running counter shared by WriteLine calls. It gives each stored line a 1-based
        /// CreditPartyID, so the first payment gets 1, the second 2, and so on.
        /// </summary>
        Int32 _transactionId = 0;
        
        public HSBCBatchPayments(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
        }

        protected HSBCBatchPaymentsHeaderLine GetHeader()
        {
            // The description is the account name followed by the event reference, cut to the
            // 24-character column. For example, a 30-character combination keeps only its first 24
            // characters, and a shorter one is kept whole.
            string description = _bankDetails.BankAccountName + _bankDetails.EventReference;
            return new HSBCBatchPaymentsHeaderLine
            {
                SubscribersAcctNo = _bankDetails.AccountParticulars,
                PaymentDescription = description.Substring(0,Math.Min(description.Length , 24))   ,
                NumberOfTransactions = LinesCount,
                BatchDueDate = _bankDetails.DateBankProcessing
            };
        }

        /// <summary>
        /// The header carries a count and a total that depend on every line, so it is only captured
        /// here and is written in WriteFooter.
        /// </summary>
        protected override void WriteHeader()
        {
            // header requires summary information about all payments. Not yet available. Storing..
            _headerTempStorage = GetHeader();
        }
        
        /// <summary>
        /// Validates a freshly built header rather than the stored one, so calling it has no side
        /// effect on the file.
        /// </summary>
        public override List<IValidationResult> ValidateHeader()
        {
            return _headerValidator.Validate(GetHeader());
        }

        protected HSBCBatchPaymentsTransactionLine GetLine(IBankPaymentLine line)
        {
            string bankCode, branchCode, accCode, suffixCode;
            // Splits the NZ account number so that only the bank and branch parts form BankID;
            // Account is derived from the whole number separately.
            Utility.SplitNZBankAccount(line.BankAccountNumber, out bankCode, out branchCode, out accCode, out suffixCode);

            return new HSBCBatchPaymentsTransactionLine
            {
                Amount = line.Amount.Value,
                BankID = bankCode + branchCode,
                Account = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber),
                OtherPartyName = line.BankAccountName,
                OtherPartyReference = line.Reference
            };
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            _transactionId++;
            HSBCBatchPaymentsTransactionLine bankLine = GetLine(line);
            // CreditPartyID is assigned here and not in GetLine, so the counter only advances for
            // lines that are actually written. Lines checked through ValidateLine keep the default
            // of 0.
            bankLine.CreditPartyID = _transactionId;
            _linesTempStorage.Add(bankLine);
        }

        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        /// <summary>
        /// The count written is the number of stored lines, which replaces the value taken from
        /// LinesCount when the header was built.
        /// </summary>
        protected override void WriteFooter()
        {
            // update header info with summary
            _headerTempStorage.NumberOfTransactions = _linesTempStorage.Count;
            // The Hash column is the plain sum of the line amounts. For example, payments of 10.50
            // and 2.25 give 12.75.
            _headerTempStorage.Hash = _linesTempStorage.Sum(l => l.Amount);
            // The header must go out before the lines because the file starts with the type-1
            // record.
            _headWriter.WriteLine(_writer, _headerTempStorage);
            foreach (var line in _linesTempStorage)
            {
                _lineWriter.WriteLine(_writer, line);
            }
        }
    }

    /// <summary>
    /// Header record fields add up to 135 characters: 1+2+4+12+3+3+24+1+53+1+6+17+8.
    /// </summary>
    [FixedLengthRecord]
    class HSBCBatchPaymentsHeaderLine : IFileRecord
    {
        [FieldFixedLength(1)]
        [ValidateNotEmpty]
        private string RecordType1 = "1";

        [FieldFixedLength(2)]
        [ValidateNotEmpty]
        private string Country = "NZ";

        [FieldFixedLength(4)]
        [ValidateNotEmpty]
        private string BankAbbreviation = "HSBC";

        [FieldFixedLength(12)]
        public string SubscribersAcctNo = "";

        [FieldFixedLength(3)]
        [FieldAlign(AlignMode.Left)]
        private string PaymentSetNo = "PS1";

        [FieldFixedLength(3)]
        private string PaymentType = "APO";

        [FieldFixedLength(24)]
        [FieldAlign(AlignMode.Left)]
        public string PaymentDescription = " ";

        [FieldFixedLength(1)]
        [ValidateNotEmpty]
        private string MaintenanceCode = "A";

        [FieldFixedLength(53)]
        private string Reserved = " ";

        [FieldFixedLength(1)]
        [ValidateNotEmpty]
        private string RecordType2 = "1";

        /// <summary>
        /// Zero-padded on the left to six digits, so 42 payments become "000042".
        /// </summary>
        [FieldFixedLength(6)]
        [ValidateNotEmpty]
        [FieldAlign(AlignMode.Right, '0')]
        public Int32 NumberOfTransactions;

        [FieldFixedLength(17)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public decimal Hash;

        [FieldFixedLength(8)]
        [FieldFormat("yyyyMMdd")]
        [ValidateNotEmpty]
        public DateTime BatchDueDate;
    }

    /// <summary>
    /// Transaction record fields also add up to 135 characters: 1+12+1+16+3+8+20+20+12+8+8+26.
    /// </summary>
    [FixedLengthRecord]
    class HSBCBatchPaymentsTransactionLine : IFileRecord
    {
        [FieldFixedLength(1)]
        [ValidateNotEmpty]
        private string RecordType = "2";

        /// <summary>
        /// The range 0 to 999999999999 matches the 12-character width. The value is right-aligned
        /// with the default padding, not zeros.
        /// </summary>
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Right)]
        [ValidateRange(0, 999999999999)]
        public Int64 CreditPartyID;

        [FieldFixedLength(1)]
        [ValidateNotEmpty]
        private string MaintenanceCode = "A";

        /// <summary>
        /// Right-aligned and zero-filled in 16 characters. The range allows thirteen integer digits
        /// and two decimals.
        /// </summary>
        [FieldFixedLength(16)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0, 9999999999999.99, ValidationCodes.Decimal15Point2FirstInvalid)]
        public decimal Amount;

        [FieldFixedLength(3)]
        private string CurrencyCode = "NZD";

        /// <summary>
        /// Built from bank plus branch. A 2-digit bank and 4-digit branch give the minimum of 6
        /// characters, and the column allows up to 8.
        /// </summary>
        [FieldFixedLength(8)]
        [FieldAlign(AlignMode.Left)]
        [ValidateNotEmpty]
        [ValidateLengthRange(6, 8)]
        public string BankID;

        /// <summary>
        /// Must be between 16 and 20 characters after separators are removed and the suffix is
        /// padded; it is left-aligned in a 20-character column.
        /// </summary>
        [FieldFixedLength(20)]
        [FieldAlign(AlignMode.Left)]
        [ValidateNotEmpty]
        [ValidateLengthRange(16, 20)]
        public string Account;

        [FieldFixedLength(20)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyName;

        [FieldFixedLength(12)]
        [FieldMaxLength(12)]
        public string OtherPartyReference;

        [FieldFixedLength(8)]
        private string Reserved1 = " ";

        [FieldFixedLength(8)]
        private string Reserved2 = " ";

        [FieldFixedLength(26)]
        private string Reserved3 = " ";
    }
}
