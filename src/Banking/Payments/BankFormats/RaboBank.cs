/*
 * Writes a payment file as fixed-width records: a header, one transaction record for each payment
 * line, and a footer with totals. GetHeader and GetLine build fresh record objects from the
 * inherited _bankDetails and from each payment line. The same builders feed both the Validate
 * methods and the Write methods, so the values that are validated are the values that are written.
 * Every write goes through the inherited _writer. The footer reads the inherited Total and
 * LinesCount.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Validation;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats
{
    /// <summary>
    /// A class for writting a Bank format file to a stream in the required format
    /// </summary>
    internal class RaboBank : PaymentFileFormat
    {
        #region Header details


        /// <summary>
        /// A method for writing a records to a stream in a fixed format
        /// </summary>
        private FixedWidthWriter<RaboBankHeaderLine> _headWriter = new FixedWidthWriter<RaboBankHeaderLine>();

        /// <summary>
        /// A validation class for the header
        /// </summary>
        private FileRecordValidator<RaboBankHeaderLine> _headerValidator = new FileRecordValidator<RaboBankHeaderLine>();
        

        /// <summary>
        /// A new header is built on each call, so ValidateHeader and WriteHeader both see the
        /// current _bankDetails.
        /// </summary>
        protected RaboBankHeaderLine GetHeader()
        {
            var raboBankHeaderLine = new RaboBankHeaderLine
            {
                NameOfUserSupplyingFile = _bankDetails.BankAccountName
            };
            // Taking .Date drops the time part, and "ddMMyy" always gives six characters, which
            // satisfies ValidateFixedLength(6) on DateToBeProcesssed.
            var headerDate = _bankDetails.DateBankProcessing.Date;
            raboBankHeaderLine.DateToBeProcesssed = headerDate.ToString("ddMMyy");
            return raboBankHeaderLine;
        }

        /// <summary>
        /// Internally validates the data
        /// </summary>
        /// <returns>List of IValidationError</returns>
        public override List<IValidationResult> ValidateHeader()
        {
            return _headerValidator.Validate(GetHeader());
        }

        /// <summary>
        /// Writes a header line to the stream
        /// </summary>
        protected override void WriteHeader()
        {
            _headWriter.WriteLine(_writer, GetHeader());
        }
        #endregion
        #region Bank Line Details
        /// <summary>
        /// A method for writing a records to a stream in a fixed format
        /// </summary>
        private FixedWidthWriter<RaboBankTransactionLine> _lineWriter = new FixedWidthWriter<RaboBankTransactionLine>();

        /// <summary>
        /// A validation class for the transaction lines
        /// </summary>
        private FileRecordValidator<RaboBankTransactionLine> _lineValidator = new FileRecordValidator<RaboBankTransactionLine>();

        
        /// <summary>
        /// Writes a transaction line to the stream
        /// </summary>
        protected override void WriteLine(IBankPaymentLine line)
        {
          var raboBankLine = GetLine(line);
            _lineWriter.WriteLine(_writer, raboBankLine );

        }

        /// <summary>
        /// Builds the transaction record by splitting the NZ account number into bank, branch, base
        /// number and suffix, then recombining the parts into this format's BSB and account fields.
        /// </summary>
        protected RaboBankTransactionLine GetLine(IBankPaymentLine line)
        {
            string lineBank, lineBranch, accountPrefix ,accountSuffix ;
            //breakup the line bank account
            Utility.SplitNZBankAccount(line.BankAccountNumber, out lineBank, out lineBranch, out accountPrefix, out accountSuffix);

            return new RaboBankTransactionLine
                       {
                           BSBNumber = lineBank + lineBranch.Substring(0, 1) + "-" + lineBranch.Substring(1),
                           AccountNumber = accountPrefix + accountSuffix.Substring(accountSuffix.Length - 2),

                           TransactionCode = Utility.GetNZTransactionType(line.Type),
                           AmountInCents = (long) (line.Amount.Value*100),
                           OtherPartyName = line.BankAccountName,

                           OtherPartyAnalysisCode = line.Code,
                           OtherPartyParticulars = line.Particulars,
                           OtherPartyReference= line.Reference,
                       };
        }
        
        /// <summary>
        /// Internally validates the data
        /// </summary>
        /// <returns>List of IValidationError</returns>
        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }
        #endregion


        /// <summary>
        /// A method for writing a trailer/footer to a stream in a fixed format
        /// </summary>
        private FixedWidthWriter<RaboBankFooterLine> _controlWriter = new FixedWidthWriter<RaboBankFooterLine>();
       
        /// <summary>
        /// Writes a footer line to the stream
        /// </summary>
        protected override void WriteFooter()
        {
            // The net and credit totals both take Total in cents, truncated the same way as each
            // line amount. The debit total is left as an empty string, so right alignment with '0'
            // fills it with zeros.
            _controlWriter.WriteLine(_writer, new RaboBankFooterLine
                                                  {
                                                      FileUserNetTotalAmount = (long) (Total*100),
                                                      FileUserCreditTotalAmount = (long) (Total*100),
                                                      TransactionsCount = LinesCount
                                                  }
                );
        }
        #region Initialize
        /// <summary>
        /// Creates and instance of the Rabo banking payment file format
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="details">IBankPaymentDetails</param>
        public RaboBank(Stream stream, IBankPaymentDetails details)
            : base(stream, details)
        {
        }
        #endregion

        #region Internal record definitions
       
        #endregion
    }

    #region Internal records
    #region header

    /// <summary>
    /// The fixed widths add up to 120 characters: 1+17+2+3+7+26+6+12+6+40.
    /// </summary>
    [FixedLengthRecord]
    internal class RaboBankHeaderLine : IFileRecord
    {
        [FieldFixedLength(1)]
        string RecordType = "0";
        [FieldFixedLength(17)]
        string Filler1 = "";
        [FieldFixedLength(2)]
        string ReelSequenceNumber = "01";
        [FieldFixedLength(3)]
        string NameOfUserFinancialInstitution = "PIB";
        [FieldFixedLength(7)]
        string Filler2 = "";
        /// <summary>
        /// The name must have between 1 and 26 characters; shorter names are padded to the fixed
        /// 26.
        /// </summary>
        [ValidateLengthRange(1, 26)]
        [FieldFixedLength(26)]
        public string NameOfUserSupplyingFile = "";
        [FieldFixedLength(6)]
        string NumberOfUserSupplyingFile="000000";
        [FieldFixedLength(12)]
        public string DescriptionOfEntriesOnFile="PAYMENTS";
        [ValidateFixedLength(6)]
        [FieldFixedLength(6)]
        public string DateToBeProcesssed = "";
        [FieldFixedLength(40)]
        string Filler3 = "";
    }

    #endregion
    #region transactions
    /// <summary>
    /// Fields are written in declaration order. Widths come from FieldFixedLength, or from
    /// FieldMaxLength together with the format string where those two are used.
    /// </summary>
    [FixedLengthRecord]
    internal class RaboBankTransactionLine : IFileRecord
    {
        [FieldFixedLength(1)]
        private string RecordType = "1";

        /// <summary>
        /// Right alignment pads with '0' up to seven characters.
        /// </summary>
        [FieldFixedLength(7)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateFixedLength(7)]
        public string BSBNumber;

        [FieldFixedLength(9)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateFixedLength(9)]
        public string AccountNumber;

        /// <summary>
        /// "D2" pads to two digits, so a code of 2 is written as "02".
        /// </summary>
        [FieldMaxLength(2)]
        [FieldFormat(format: "D2")]
        public int TransactionCode;

        /// <summary>
        /// "D10" zero-pads to ten digits. The range check caps the amount at 9999999999 cents, the
        /// largest value that fits in ten digits.
        /// </summary>
        [FieldMaxLength(10)]
        [FieldFormat(format: "D10")]
        [ValidateRange(0.000000000, 0.9999999999e10, ValidationCodes.BetweenFormatRequiredValueMustBeBetween)]
        public long AmountInCents;

        [FieldFixedLength(1)]
        String Indicator = " ";
    
        [FieldFixedLength(16)]
        String TraceRecord = " ";
        
        [FieldFixedLength(16)]
        String NameOfRemitter = " ";
        
        /// <summary>
        /// Left alignment pads the name on the right to 32 characters. An empty name is reported as
        /// a payee-name error.
        /// </summary>
        [FieldFixedLength(32)]
        [FieldAlign(AlignMode.Left)]
        [ValidateNotEmpty(ValidationCodes.PayeeNameNullOrEmptyException)]
        public string OtherPartyName;


        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyAnalysisCode;

        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyParticulars;

        [FieldFixedLength(12)]
        [FieldAlign(AlignMode.Left)]
        public string OtherPartyReference;
        /// <summary>
        /// Amount of witholding tax, zero padded to 8 digits
        /// </summary>
        [FieldMaxLength(8)]
       [FieldFormat(format: "D8")]
        private int AmountOfWithholdingTax;
    }
    #endregion
    #region Footer
    /// <summary>
    /// The fixed widths add up to 120 characters: 1+7+12+10+10+10+6+24+40, which is the same width
    /// as the header.
    /// </summary>
    [FixedLengthRecord]
    internal class RaboBankFooterLine : IFileRecord
    {
        [FieldFixedLength(1)]
        string RecordType = "7";
        /// <summary>
        /// The footer carries a fixed all-zero BSB instead of a real branch.
        /// </summary>
        [FieldFixedLength(7)]
        string BSBNumber = "000-000";
        [FieldFixedLength(12)]
        string Blank1 = "";
        [FieldFixedLength(10)]
        [FieldAlign(AlignMode.Right, '0')]
        string FileUserDebitTotalAmount = "";

        [FieldFixedLength(10)]
        [FieldAlign(AlignMode.Right, '0')]
        [ValidateRange(0.000000000, 0.9999999999e10, ValidationCodes.BetweenFormatRequiredValueMustBeBetween)]
        public long FileUserNetTotalAmount;

        /// <summary>
        /// This holds the same value as FileUserNetTotalAmount, because WriteFooter assigns both
        /// from Total.
        /// </summary>
        [FieldFixedLength(10)]
        [FieldAlign(AlignMode.Right,'0')]
        [ValidateRange(0.000000000, 0.9999999999e10, ValidationCodes.BetweenFormatRequiredValueMustBeBetween)]
        public long FileUserCreditTotalAmount;

        /// <summary>
        /// LinesCount is zero-padded on the left to six digits.
        /// </summary>
        [FieldFixedLength(6)]
        [FieldAlign(AlignMode.Right, '0')]
        public int TransactionsCount;

        [FieldFixedLength(24)]
        string Blank2 = "";
        [FieldFixedLength(40)]
        string Blank3 = "";
    } 
    #endregion
    #endregion
}
