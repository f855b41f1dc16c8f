/*
 * Writes an ASB-style comma-delimited file with no header or control record. Each payment becomes
 * one transaction line that also repeats the paying account and the batch date. WriteLine only
 * buffers mapped lines in memory; WriteFooter writes them all, which lets the final line go out
 * without a trailing line break. If WriteFooter is never reached, nothing is written. ValidateLine
 * builds the same record as WriteLine, so validation reflects the written values.
 */
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.IDomain.Banking;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    internal class ASB : PaymentFileFormat
    {
        private DelimitedWriter<ASBTransactionLine> _lineWriter;

        private FileRecordValidator<ASBTransactionLine> _lineValidator;

        /// <summary>
        /// Holds every mapped line until WriteFooter. It is never cleared, so an instance produces
        /// one file.
        /// </summary>
        private IList<ASBTransactionLine> _linesTempStorage;

        public ASB(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
            _lineWriter = new DelimitedWriter<ASBTransactionLine>();

            _lineValidator = new FileRecordValidator<ASBTransactionLine>();
            _linesTempStorage = new List<ASBTransactionLine>();
        }

        protected override void WriteHeader()
        {
        }

        /// <summary>
        /// Amount is passed as the raw decimal rather than converted to cents as in the other
        /// formats here.
        /// </summary>
        protected ASBTransactionLine GetLine(IBankPaymentLine line)
        {
            return new ASBTransactionLine
            {
                Date = _bankDetails.DateBankProcessing,
                SubscriberAccountNo = Utility.RemoveSeparatorPadSuffixNZBankAccount(_bankDetails.BankAccountNumber),
                Amount = line.Amount.Value,
                OtherPartyParticulars = line.Particulars,
                OtherPartyAnalysisCode = line.Code,
                OtherPartyReference = line.Reference,
                AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber),
                SubscribersParticulars = _bankDetails.EventParticulars,
                SubscribersAnalysisCode = _bankDetails.EventCode,
                SubscribersReference = _bankDetails.EventReference,
                OtherPartyName = line.BankAccountName,
            };
        }

        public override List<API.Core.Validation.IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        protected override void WriteLine(IBankPaymentLine line)
        {
            _linesTempStorage.Add(GetLine(line));
        }

        /// <summary>
        /// With no buffered lines the loop writes nothing and the file stays empty. With a single
        /// line, only the no-newline branch runs.
        /// </summary>
        protected override void WriteFooter()
        {
            for (var i = 0; i < _linesTempStorage.Count; i++)
            {
                var item = _linesTempStorage[i];
                if (i == _linesTempStorage.Count - 1)
                {
                    // Don't write new line character for the last line
                    _lineWriter.Write(_writer, item);
                }
                else
                {
                    _lineWriter.WriteLine(_writer, item);
                }
            }

        }
    }

    /// <summary>
    /// BatchName is a fixed private value that ASB never sets.
    /// </summary>
    [DelimitedRecord(",")]
    internal class ASBTransactionLine : IFileRecord
    {
        [FieldMaxLength(20)]
        private string BatchName = "Direct Credit";

        /// <summary>
        /// The yyyy/MM/dd pattern always renders ten characters, which matches the fixed length.
        /// </summary>
        [FieldFixedLength(10)]
        [FieldFormat("yyyy/MM/dd")]
        public DateTime Date;

        [FieldMaxLength(22), ValidateLengthRange(15, 22)]
        public string SubscriberAccountNo;

        /// <summary>
        /// The upper bound 9999999.99 is ten characters long, matching the field's maximum length.
        /// Negative amounts fail.
        /// </summary>
        [FieldMaxLength(10)]
        [ValidateRange(0, 9999999.99, API.ValidationCodes.Value_10_Max_Length_Constraint)]
        public decimal Amount;

        [FieldMaxLength(12)]
        public string OtherPartyParticulars;

        [FieldMaxLength(12)]
        public string OtherPartyAnalysisCode;

        [FieldMaxLength(12)]
        public string OtherPartyReference;

        [FieldMaxLength(22), ValidateLengthRange(15, 22)]
        public string AccountNumber;

        [FieldMaxLength(12)]
        public string SubscribersParticulars;

        [FieldMaxLength(12)]
        public string SubscribersAnalysisCode;

        [FieldMaxLength(12)]
        public string SubscribersReference;

        /// <summary>
        /// An empty payee account name fails validation, so every payment line needs one.
        /// </summary>
        [FieldMaxLength(20), ValidateNotEmpty(API.ValidationCodes.Field_20_requires_value)]
        public string OtherPartyName;
    }
}
