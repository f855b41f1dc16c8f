/*
 * Builds an ABA direct-entry payment file from the bank details and payment lines provided through
 * the PaymentFileFormat base class. The output is a header record, one transaction record per
 * payment line, an optional self-balancing transaction, and a file total record. Each record is a
 * typed object that FixedWidthWriter turns into one text line, using the attributes on its fields.
 * The Validate methods build exactly the same record objects as the matching Write methods, so a
 * check sees what would be written. The base class supplies _writer, _bankDetails, Total and
 * LinesCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    internal class ABA : PaymentFileFormat
    {
        /// <summary>
        /// Each writer reflects over its record type once, in its constructor, so these are built
        /// once per ABA instance and reused for every line written.
        /// </summary>
        private readonly FixedWidthWriter<ABAHeaderLine> _headWriter;
        private readonly FixedWidthWriter<ABATransactionLine> _lineWriter;
        private readonly FixedWidthWriter<ABAFileTotalLine> _totalWriter;

        /// <summary>
        /// Validators for the header and transaction records. The total record is built only in
        /// WriteFooter and is not passed through a validator here.
        /// </summary>
        private readonly FileRecordValidator<ABAHeaderLine> _headerValidator;
        private readonly FileRecordValidator<ABATransactionLine> _lineValidator;

        public ABA(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _headWriter = new FixedWidthWriter<ABAHeaderLine>();
            _lineWriter = new FixedWidthWriter<ABATransactionLine>();
            _totalWriter = new FixedWidthWriter<ABAFileTotalLine>();
            _headerValidator = new FileRecordValidator<ABAHeaderLine>();
            _lineValidator = new FileRecordValidator<ABATransactionLine>();
        }

        /// <summary>
        /// Builds a new header from _bankDetails on every call, so ValidateHeader and WriteHeader
        /// always work on identical values.
        /// </summary>
        protected ABAHeaderLine GetHeader()
        {
            return new ABAHeaderLine()
            {
                BankCode = _bankDetails.BankCode,
                BankAccountName = _bankDetails.BankAccountName,
                DirectEntryId = _bankDetails.DirectEntryUserId,
                ProcessingDate = _bankDetails.DateBankProcessing
            };
        }

        public override List<IValidationResult> ValidateHeader()
        {
            return _headerValidator.Validate(GetHeader());
        }

        protected override void WriteHeader()
        {
            _headWriter.WriteLine(_writer, GetHeader());
        }

        /// <summary>
        /// Maps one payment line to a transaction record. The payee fields come from the line, and
        /// the payer fields come from the file's own bank details. Amount is turned into whole
        /// cents by multiplying by 100 and casting to long, which drops any fraction. For example,
        /// 12.34 becomes 1234, and 12.345 also becomes 1234.
        /// </summary>
        protected ABATransactionLine GetLine(IBankPaymentLine line)
        {
            return new ABATransactionLine()
            {
                // bank details
                PayeeBSB = FormatBSBNumber(line.BSBNumber),
                PayeeBankAccountNumber = line.BankAccountNumber,
                TransactionCode = GetABATranscationType(line.Type), // 50 for other creditors
                AmountInCents = (long)(line.Amount.Value * 100),
                PayeeBankAccountName = line.BankAccountName,
                LodgmentReference = line.Particulars,
                PayerBSB = FormatBSBNumber(_bankDetails.BSBNumber),
                PayerBankAccountNumber = _bankDetails.BankAccountNumber,
                Remitter = _bankDetails.RemitterName
            };
        }

        /// <summary>
        /// Checks the same record that WriteLine would emit, so callers can test each payment
        /// before writing.
        /// </summary>
        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
        }

        protected override void WriteFooter()
        {
            // The self-balancing record sends the whole file total back to the payer's own account
            // with code 13, so the file nets to zero.
            if (_bankDetails.UseSelfBalancingLine)
            {
                _lineWriter.WriteLine(_writer, new ABATransactionLine()
                {
                    // bank details
                    PayeeBSB = FormatBSBNumber(_bankDetails.BSBNumber),
                    PayeeBankAccountNumber = _bankDetails.BankAccountNumber,
                    TransactionCode = 13,
                    AmountInCents = (long)(Total * 100),
                    PayeeBankAccountName = _bankDetails.BankAccountName,
                    LodgmentReference = _bankDetails.EventParticulars,
                    PayerBSB = FormatBSBNumber(_bankDetails.BSBNumber),
                    PayerBankAccountNumber = _bankDetails.BankAccountNumber,
                    Remitter = _bankDetails.RemitterName
                });
            }

            // Trace with Total 150.25 and LinesCount 3. With balancing, the extra line above
            // carries 15025, and this record gets net 0, credit 15025, debit 15025 and count 4.
            // Without balancing, it gets net 15025, credit 15025, debit 0 and count 3. The count
            // includes the balancing line only when that line was written.
            _totalWriter.WriteLine(_writer, new ABAFileTotalLine()
            {
                FileNetTotalAmountInCents = _bankDetails.UseSelfBalancingLine ? 0 : (long)(Total * 100),
                FileCreditTotalAmountInCents = _bankDetails.UseSelfBalancingLine ? (long)(Total * 100) : (long)(Total * 100),
                FileDebitTotalAmountInCents = _bankDetails.UseSelfBalancingLine ? (long)(Total * 100) : 0,
                FileTransactionLinesCount = LinesCount + (_bankDetails.UseSelfBalancingLine ? 1 : 0)
            });
        }

        /// <summary>
        /// SpendMoney, PayBills and PayLiability map to 50, and PayEmployees maps to 53. Every
        /// other value, including enum members added later, falls through to 13, the same code the
        /// self-balancing line uses.
        /// </summary>
        private static int GetABATranscationType(PaymentTransactionType type)
        {
            switch (type)
            {
                case PaymentTransactionType.SpendMoney:
                case PaymentTransactionType.PayBills:
                case PaymentTransactionType.PayLiability:
                    return 50; //50 for other creditors

                case PaymentTransactionType.PayEmployees:
                    return 53; // 53 for payroll

                default:
                    return 13; // Unknown Code
            }
        }

        /// <summary>
        /// A six-character value gets a dash after its third character, so "123456" becomes
        /// "123-456" and fits the seven-wide BSB fields. Null or empty gives an empty string, which
        /// the writer pads to blanks. Any other length is passed through unchanged, and the writer
        /// cuts it to seven characters if it is longer.
        /// </summary>
        private static string FormatBSBNumber(string unformattedBSBNumber)
        {
            return string.IsNullOrEmpty(unformattedBSBNumber)
                ? string.Empty
                : unformattedBSBNumber.Length == 6
                    ? unformattedBSBNumber.Insert(3, "-")
                    : unformattedBSBNumber;
        }
    }
}
