/*
 * Writes a BNZ-style comma-delimited batch: a header naming the paying account and dates, one
 * transaction record per payment, and a control record with the total in cents, the line count and
 * an 11-character hash. GetHeader and GetLine build the records for both validation and writing.
 * WriteLine adds each payee's GetBranchAndAccount value to _hash, and WriteFooter reads that sum,
 * so the footer counts only lines written before it. The hash is kept as text and relies on the
 * record's zero-fill alignment instead of a numeric format.
 */
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.IDomain.Banking;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    internal class BNZ : PaymentFileFormat
    {
        private DelimitedWriter<BNZHeaderLine> _headWriter;
        private DelimitedWriter<BNZTransactionLine> _lineWriter;
        private DelimitedWriter<BNZControlLine> _controlWriter;

        private FileRecordValidator<BNZHeaderLine> _headerValidator;
        private FileRecordValidator<BNZTransactionLine> _lineValidator;

        /// <summary>
        /// Sum over written lines only; ValidateLine does not change it.
        /// </summary>
        private decimal _hash;

        public BNZ(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _headWriter = new DelimitedWriter<BNZHeaderLine>();
            _lineWriter = new DelimitedWriter<BNZTransactionLine>();
            _controlWriter = new DelimitedWriter<BNZControlLine>();

            _headerValidator = new FileRecordValidator<BNZHeaderLine>();
            _lineValidator = new FileRecordValidator<BNZTransactionLine>();

        }

        /// <summary>
        /// The subscriber account only has its separators removed; it does not go through the
        /// suffix-padding helper used for payee accounts. Validation then requires 15 or 16
        /// characters.
        /// </summary>
        protected BNZHeaderLine GetHeader()
        {
            return new BNZHeaderLine
            {
                SubscribersAcctNo = Utility.RemoveSeparatorNZBankAccount(_bankDetails.BankAccountNumber),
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
        /// The cents conversion truncates, so 10.999 gives 1099. OtherPartyAlphaReference is not
        /// set here because the record keeps it as a private empty value.
        /// </summary>
        protected BNZTransactionLine GetLine(IBankPaymentLine line)
        {
            return new BNZTransactionLine
            {
                AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber),
                TransactionCode = Utility.GetNZTransactionType(line.Type),
                AmountInCents = (long)(line.Amount.Value * 100),
                OtherPartyName = line.BankAccountName,
                OtherPartyReference = line.Reference,
                OtherPartyAnalysisCode = line.Code,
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

        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
            _hash += Utility.GetBranchAndAccount(line.BankAccountNumber);
        }

        /// <summary>
        /// The hash text is cut to its last 11 characters and kept as a string, so 123456789012345
        /// becomes 56789012345. A short sum such as 4512 stays 4512 and is filled on the left with
        /// zeros by the Hash field's alignment.
        /// </summary>
        protected override void WriteFooter()
        {
            _controlWriter.WriteLine(_writer, new BNZControlLine
            {
                BatchTotalAmountInCents = (long)(Total * 100),
                NumberOfTransactions = LinesCount,
                Hash = _hash.ToString().Substring(Math.Max(0, _hash.ToString().Length - 11)),
            });
        }
    }

    [DelimitedRecord(",")]
    internal class BNZHeaderLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private string RecordType = "1";

        [FieldMaxLength(6)]
        private string SubscriberID = "";

        [FieldMaxLength(2)]
        private string BatchNumber = "";

        [FieldMaxLength(4)]
        private string BatchSequenceNumber = "";

        [FieldMaxLength(16), ValidateLengthRange(15, 16)]
        public string SubscribersAcctNo = "";

        /// <summary>
        /// The batch type is fixed at 7 and is never set by BNZ.
        /// </summary>
        [FieldMaxLength(1)]
        private string BatchType = "7";

        [FieldMaxLength(1)]
        private string Indicator = "";

        /// <summary>
        /// Two-digit years keep each date to six characters.
        /// </summary>
        [FieldMaxLength(6)]
        [FieldFormat("yyMMdd")]
        public DateTime BatchDueDate = new DateTime();

        [FieldMaxLength(6)]
        [FieldFormat("yyMMdd")]
        public DateTime BatchCreationDate = new DateTime();
    }

    [DelimitedRecord(",")]
    internal class BNZTransactionLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private string RecordType = "2";

        [FieldMaxLength(16)]
        public string AccountNumber;

        [FieldMaxLength(2)]
        [FieldFormat("D2")]
        public int TransactionCode;

        /// <summary>
        /// Allows up to twelve digits and fails negative amounts.
        /// </summary>
        [FieldMaxLength(12)]
        [FieldFormat("D")]
        [ValidateRange(0, 999999999999, API.ValidationCodes.Field_11_Max_Length_Constraint)]
        public long AmountInCents;

        [FieldMaxLength(20)]
        public string OtherPartyName;

        [FieldMaxLength(12)]
        public string OtherPartyReference;

        [FieldMaxLength(12)]
        public string OtherPartyAnalysisCode;

        [FieldMaxLength(12)]
        private string OtherPartyAlphaReference = "";

        [FieldMaxLength(12)]
        public string OtherPartyParticulars;

        /// <summary>
        /// An empty subscriber name fails validation, so the bank details must carry an account
        /// name.
        /// </summary>
        [FieldMaxLength(20), ValidateNotEmpty(API.ValidationCodes.Subscriber_Name_requires_value)]
        public string SubscribersName;

        [FieldMaxLength(12)]
        public string SubscribersAnalysisCode;

        [FieldMaxLength(12)]
        public string SubscribersReference;

        [FieldMaxLength(12)]
        public string SubscribersParticulars;
           
    }

    [DelimitedRecord(",")]
    internal class BNZControlLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private string RecordType = "3";

        /// <summary>
        /// Validation allows up to eighteen digits within a twenty-character field.
        /// </summary>
        [FieldMaxLength(20)]
        [FieldFormat("D")]
        [ValidateRange(0, 999999999999999999, API.ValidationCodes.Field_11_Max_Length_Constraint)]
        public long BatchTotalAmountInCents;

        [FieldMaxLength(6)]
        [FieldFormat("D")]
        public int NumberOfTransactions;

        [FieldFixedLength(11)]
        [FieldAlign(AlignMode.Right, '0')]
        public string Hash;
    }
}
