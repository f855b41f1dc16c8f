#region Imports

using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.DynamicWrapper;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;
using VALNEVIK.Huxley.Services.API.SharedServices;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    /// <summary>
    /// A class for writting a National Bank format file to a stream in the required format
    /// </summary>
    internal class NationalBank : PaymentFileFormat
    {
        #region Header details
        #endregion
        #region Bank Line Details

        /// <summary>
        /// A method for writing a records to a stream in a delimited format
        /// </summary>
        private DelimitedWriter<NationalBankTransactionLine> _lineWriter = new DelimitedWriter<NationalBankTransactionLine>();
        
        /// <summary>
        /// A validation class for the transaction lines
        /// </summary>
        private FileRecordValidator<NationalBankTransactionLine> _lineValidator = new FileRecordValidator<NationalBankTransactionLine>();
        #endregion

        #region Initialize
        /// <summary>
        /// Creates and instance of the national bank class
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="details">IBankPaymentDetails</param>
        public NationalBank(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
           
        }
        #endregion


        /// <summary>
        /// This format has no header line
        /// </summary>
        protected override void WriteHeader()
        {
        }

        /// <summary>
        /// Builds one comma-delimited line. Text is copied as is, with no character stripping, and
        /// the amount stays in dollars rather than cents. The subscriber fields come from the batch
        /// details and repeat on every line.
        /// </summary>
        protected NationalBankTransactionLine GetLine(IBankPaymentLine line)
        {
            var nbline = new NationalBankTransactionLine()
            {
                Amount = line.Amount.Value,
                AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber),
                OtherPartyName = line.BankAccountName ,
                SubscribersReference  = _bankDetails.EventReference,
                SubscribersAnalysisCode   = _bankDetails.EventCode,
                SubscribersParticulars = _bankDetails.EventParticulars,

                OtherPartyReference = line.Reference ,
                OtherPartyAnalysisCode = line.Code ,
                OtherPartyParticulars  = line.Particulars 
                            };
            return nbline;
        }

        /// <summary>
        /// Writes a transaction line to the stream
        /// </summary>
        protected override void WriteLine(IBankPaymentLine line)
        {
            _lineWriter.WriteLine(_writer, GetLine(line));
        }

        /// <summary>
        /// Validates the same record that WriteLine would write.
        /// </summary>
        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        /// <summary>
        /// This format has no footer line
        /// </summary>
        protected override void WriteFooter()
        {
        }
    }

    #region Internal record definitions
    #region transactions

    [DelimitedRecord(",")]
    internal class NationalBankTransactionLine : IFileRecord
    {
        /// <summary>
        /// Written as a decimal amount. Anything from 0 up to 9,999,999,999.99 passes, so a zero
        /// amount is accepted in this format.
        /// </summary>
        [FieldMaxLength(13)]
        [ValidateRange(0.0000000000, 0.999999999999e10, ValidationCodes.BetweenFormatRequiredValueMustBeBetweenException)]
        public decimal Amount = 0;

        /// <summary>
        /// The cleaned account number may be 15 to 17 characters.
        /// </summary>
        [FieldMaxLength(17)]
        [ValidateLengthRange(15, 17)]
        public string AccountNumber;

        /// <summary>
        /// A null or empty payee name fails validation.
        /// </summary>
        [FieldMaxLength(20)]
        [ValidateNotEmpty(ValidationCodes.StringNullOrEmptyException)]
        public string OtherPartyName;


        [FieldMaxLength(12)]
        public string SubscribersReference;

        [FieldMaxLength(12)]
        public string SubscribersAnalysisCode; //SubscribersAnalysisCode  =/alpha =/special 12
        
        [FieldMaxLength(12)]
        public string SubscribersParticulars;

        [FieldMaxLength(12)]
        public string OtherPartyReference;

        [FieldMaxLength(12)]
        public string OtherPartyAnalysisCode; //SubscribersAnalysisCode  =/alpha =/special 12

        [FieldMaxLength(12)]
        public string OtherPartyParticulars;
    }
    #endregion
    #endregion
}
