/*
 * Writes a payment file made only of D records, one per payment line, with no header or footer
 * record. GetLine splits both the payee's account and the subscriber's own account into four parts
 * and fills a WestpacTransactionLine whose attributes zero-pad the numeric parts, upper-case the
 * text fields and fix each field's width. ValidateLine and WriteLine both start from GetLine, so
 * the checked record is the one written. Nothing is kept between calls, so lines can be validated
 * or written in any order.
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
    /// Declared widths add up to 180 characters; RecordType, SequenceNumber, MTSSource and Blanks
    /// are the same constants on every line.
    /// </summary>
    [FixedLengthRecord]
    internal class WestpacTransactionLine : IFileRecord
    {
        [FieldFixedLength(1)]
        private string RecordType = "D";
        [FieldFixedLength(6)]
        private string SequenceNumber = "000000";
        /// <summary>
        /// Account parts are right-aligned and padded with zeros, so a suffix of 2 becomes 0002 and
        /// an account part of 1234567 becomes 01234567; empty parts fail validation.
        /// </summary>
        [FieldFixedLength(2)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string OtherPartyBankCode;
        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string OtherPartyBranchNumber;
        [FieldFixedLength(8)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string OtherPartyAccountNumber;
        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string OtherPartySuffix;
        /// <summary>
        /// Code from Utility.GetNZTransactionType for the line's type, written as two digits, so 5
        /// becomes 05.
        /// </summary>
        [FieldMaxLength(2)]
        [FieldFormat("D2")]
        public int TransactionCode;
        /// <summary>
        /// The range check allows up to fifteen digits, matching the D15 field.
        /// </summary>
        [FieldMaxLength(15)]
        [FieldFormat("D15")]
        [ValidateRange(0, 999999999999999, ValidationCodes._4464_Amount_must_be_a_whole_number_of_cents_between_0_00_and)]
        public long AmountInCents;
        /// <summary>
        /// Text fields are upper-cased and left-aligned; unlike in TSB, GetLine passes the name
        /// through without padding or cutting it to 20 characters.
        /// </summary>
        [FieldFixedLength(20)]
        [FieldAlign(AlignMode.Left)]
        [FieldCase(CaseMode.Upper)]
        public string OtherPartyName;
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        [FieldCase(CaseMode.Upper)]
        public string OtherPartyParticulars;
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        [FieldCase(CaseMode.Upper)]
        public string OtherPartyAnalysisCode;
        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        [FieldCase(CaseMode.Upper)]
        public string OtherPartyReference;
        [FieldFixedLength(2)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string SubscriberBankCode;
        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string SubscriberBranchNumber;
        [FieldFixedLength(8)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string SubscriberAccountNumber;
        [FieldFixedLength(4)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateNotEmpty]
        public string SubscriberSuffix;
        [FieldFixedLength(20)]
        [FieldAlign(AlignMode.Left)]
        [FieldCase(CaseMode.Upper)]
        public string SubscribersName;
        [FieldMaxLength(2)]
        private string MTSSource = "DC";
        [FieldFixedLength(42)]
        private string Blanks = " ";
    }

    internal class Westpac : PaymentFileFormat
    {
        private readonly FileFormats.FixedWidthWriter<WestpacTransactionLine> _lineWriter;
        private readonly FileRecordValidator<WestpacTransactionLine> _lineValidator;

        public Westpac(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _lineWriter = new FileFormats.FixedWidthWriter<WestpacTransactionLine>();
            _lineValidator = new FileRecordValidator<WestpacTransactionLine>();
        }

        /// <summary>
        /// No header record is written, so the file starts with the first D record.
        /// </summary>
        protected override void WriteHeader()
        {
        }

        protected WestpacTransactionLine GetLine(IBankPaymentLine line)
        {
            string bankCode;
            string branchNumber;
            string acctNo;
            string suffix;
            string subBankCode;
            string subBranchNumber;
            string subAcctNo;
            string subSuffix;

            // The payee's account and the subscriber's account are split the same way; the
            // subscriber parts repeat on every line.
            Utility.SplitNZBankAccount(line.BankAccountNumber, out bankCode, out branchNumber, out acctNo, out suffix);
            Utility.SplitNZBankAccount(_bankDetails.BankAccountNumber, out subBankCode, out subBranchNumber, out subAcctNo, out subSuffix);

            // The cast to long drops any fraction of a cent, so 12.345 becomes 1234, and a null
            // Amount makes Value throw.
            return new WestpacTransactionLine
            {
                OtherPartyBankCode = bankCode,
                OtherPartyBranchNumber = branchNumber,
                OtherPartyAccountNumber = acctNo,
                OtherPartySuffix = suffix,
                TransactionCode = Utility.GetNZTransactionType(line.Type),
                AmountInCents = (long)(line.Amount.Value * 100),
                OtherPartyName = line.BankAccountName,
                OtherPartyParticulars = line.Particulars,
                OtherPartyAnalysisCode = line.Code,
                OtherPartyReference = line.Reference,
                SubscriberBankCode = subBankCode,
                SubscriberBranchNumber = subBranchNumber,
                SubscriberAccountNumber = subAcctNo,
                SubscriberSuffix = subSuffix,
                SubscribersName = _bankDetails.BankAccountName
            };
        }

        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
        }

        /// <summary>
        /// No control record is written, so no count or total follows the last line.
        /// </summary>
        protected override void WriteFooter()
        {
        }
    }
}
