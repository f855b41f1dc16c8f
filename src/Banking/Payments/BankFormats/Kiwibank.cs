#region Imports

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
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
    internal class Kiwibank : PaymentFileFormat
    {
        /// <summary>
        /// A method for writing a records to a stream in a delimited format
        /// </summary>
        private readonly DelimitedWriter<KiwibankHeaderLine> _headWriter = new DelimitedWriter<KiwibankHeaderLine>();
        
        /// <summary>
        /// A method for writing a records to a stream in a delimited format
        /// </summary>
        private readonly DelimitedWriter<KiwibankTransactionLine> _lineWriter = new DelimitedWriter<KiwibankTransactionLine>();
        
        /// <summary>
        /// A method for writing a trailer to a stream in a delimited format
        /// </summary>
        private readonly DelimitedWriter<KiwibankTrailerLine> _trailerWriter = new DelimitedWriter<KiwibankTrailerLine>();
        
        /// <summary>
        /// A validation class for the header
        /// </summary>
        private readonly FileRecordValidator<KiwibankHeaderLine> _headerValidator = new FileRecordValidator<KiwibankHeaderLine>();
        
        /// <summary>
        /// A validation class for the transaction lines
        /// </summary>
        private readonly FileRecordValidator<KiwibankTransactionLine> _lineValidator = new FileRecordValidator<KiwibankTransactionLine>();
        
        /// <summary>
        /// A record containing the company name 
        /// </summary>
        private readonly string _companyName;

        /// <summary>
        /// Rolling total of the account numbers written
        /// </summary>
        private long _hash;
        #region Initialize
        /// <summary>
        /// Creates and instance of the kiwibank class
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="details">IBankPaymentDetail</param>
        /// <param name="companyName">Company name</param>
        public Kiwibank(Stream stream, IBankPaymentDetails details, string companyName)
            : base(stream, details)
        {
            _companyName = companyName;
        }
        #endregion
        #region Header details
        /// <summary>
        /// Builds the header from the batch details. ValidateHeader and WriteHeader both call this,
        /// so the values checked are the values written. The account number gets the same clean-up
        /// as on transaction lines.
        /// </summary>
        protected KiwibankHeaderLine GetHeader()
        {
            return new KiwibankHeaderLine()
                       {
                           AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(_bankDetails.BankAccountNumber ),
                           BatchDueDate = _bankDetails.DateBankProcessing  ,
                           FileDate= _bankDetails.DateSystemProcessing ,
                       };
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
        /// Builds one transaction record, used by both ValidateLine and WriteLine. Free-text fields
        /// on both sides pass through the character filter, and only the two name fields keep their
        /// spaces.
        /// </summary>
        protected KiwibankTransactionLine GetLine(IBankPaymentLine line)
        {
            // Convert.ToInt64 rounds to the nearest whole cent, ties to even, rather than
            // truncating: 12.347 gives 1234.7 and then 1235.
            return new KiwibankTransactionLine
                       {
                           AccountNumber = Utility.RemoveSeparatorPadSuffixNZBankAccount(line.BankAccountNumber ),
                           TransactionCode = Utility.GetNZTransactionType(line.Type ),
                           AmountInCents = Convert.ToInt64(line.Amount.Value * 100),
                           OtherPartyName = StripInvalidCharactersSpaceValid(line.BankAccountName),
                           OtherPartyCode = StripInvalidCharacters(line.Code ),
                           OtherPartyReference = StripInvalidCharacters(line.Reference),
                           OtherPartyParticulars = StripInvalidCharacters(line.Particulars ),

                           ThisPartyName = StripInvalidCharactersSpaceValid(_bankDetails.BankAccountName),
                           ThisPartyCode = StripInvalidCharacters(_bankDetails.EventCode ),
                           ThisPartyReference = StripInvalidCharacters(_bankDetails.EventReference ),
                           ThisPartyParticulars = StripInvalidCharacters(_bankDetails.EventParticulars )
            
                       };

        }

        /// <summary>
        /// This is the body of a regex character class, not a full pattern. The trailing '-' is
        /// literal only because it sits last; a character added after it would turn it into a
        /// range. A ']' or '\' added here would change the pattern.
        /// </summary>
        private const string ValidCharactersRegex = "a-zA-Z0-9(+$*!);/?:`=&-";

        /// <summary>
        /// A simple wrapper:
        /// Strips invalid charactersSpace valid
        /// </summary>
        /// <param name="unStrippedText"></param>
        /// <returns></returns>
        private static string StripInvalidCharactersSpaceValid(string unStrippedText)
        {
            return StripInvalidCharacters(unStrippedText, GetRegexWithWhiteSpaceIncluded(ValidCharactersRegex));
        }

        /// <summary>
        /// A simple wrapper:
        /// Strips invalid characters based the valid characters on the Kiwibank regex
        /// </summary>
        /// <param name="unStrippedText"></param>
        /// <param name="validCharactersRegex"></param>
        /// <returns></returns>
        private static string StripInvalidCharacters(string unStrippedText, string validCharactersRegex = ValidCharactersRegex)
        {
            // Null is passed through as null, and an empty string comes back empty.
            if (unStrippedText == null)
            {
                return unStrippedText;
            }

            //Build to a regex that is the invalid characters
            var regex = string.Format("[^{0}]", validCharactersRegex);
            
            // Every character outside the allowed set is removed, not replaced. "Smith & Co."
            // becomes "Smith&Co", or "Smith & Co" when spaces are allowed.
            return Regex.Replace(unStrippedText, regex, string.Empty);
        }

        /// <summary>
        /// Puts the space first in the class, so it never lands after the trailing '-' and forms a
        /// range.
        /// </summary>
        private static string GetRegexWithWhiteSpaceIncluded(string validCharactersRegex)
        {
            // Skips adding a second space when one is already in the set.
            if (validCharactersRegex.Contains(" "))
            {
                return validCharactersRegex;
            }
            return " " + validCharactersRegex;
        }

        public override List<IValidationResult> ValidateLine(IBankPaymentLine bankLine)
        {
            return _lineValidator.Validate(GetLine(bankLine));
        }

        /// <summary>
        /// Writes a transaction line to the stream and adds its account to the hash total
        /// </summary>
        protected override void WriteLine(IBankPaymentLine line)
        {
            // The record is written before the hash is updated. If the split or the parse below
            // throws, the line is already in the stream but not in the hash.
            _lineWriter.WriteLine(_writer, GetLine(line));
            //calc hash - rolling total of the accountnumber
            string lineBank, lineBranch, accountPrefix ,accountSuffix ;
            Utility.SplitNZBankAccount(line.BankAccountNumber,out lineBank, out lineBranch, out accountPrefix, out accountSuffix  );
            // Adds the branch and account prefix, joined as digits: branch "0123" with prefix
            // "4567890" adds 1234567890. Bank and suffix are left out, and long.Parse throws on
            // any non-digit. Only WriteLine adds here, so validation calls leave the total alone,
            // and nothing in this class resets it.
            _hash += long.Parse(lineBranch + accountPrefix );
        }
        #endregion


        /// <summary>
        /// Writes a trailer line to the stream
        /// </summary>
        protected override void WriteFooter()
        {
            // The cast truncates toward zero, so a Total of 12.347 gives 1234 cents.
            _trailerWriter.WriteLine(_writer,
                                   new KiwibankTrailerLine
                                       {
                                           TransactionAmountInCents = (Int64)(Total * 100),
                                           TransactionCount = LinesCount,
                                           Hash = FormatHash(_hash),
                                       }

                );
        }
        /// <summary>
        /// Formats the hash to a standard format
        /// </summary>
        /// <param name="hash">running total of account # sec sections</param>
        /// <returns></returns>
        private static string FormatHash(long hash)
        {
            // The result is always exactly 11 characters. Shorter totals are zero-padded, so 42
            // gives "00000000042". Longer ones keep only the last 11 digits, so 123456789012 gives
            // "23456789012".
            var result = hash.ToString().PadLeft(11, '0');
            return result.Substring(result.Length - 11);
        }
        #region Internal record definitions

        #endregion
    }

    #region Internal records
    #region header
    /// <summary>
    /// Comma-delimited header, marked by RecordType 1. The fields with fixed initial values are the
    /// same in every file.
    /// </summary>
    [DelimitedRecord(",")]
    internal class KiwibankHeaderLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private int RecordType = 1;

        [FieldMaxLength(7)]
        string DirectCreditAuthCode = String.Empty;

        [FieldMaxLength(7)]
        int BatchNumber;

        [FieldMaxLength(7)]
        String BatchSequenceNumber = String.Empty;


        /// <summary>
        /// The cleaned account number must be 15 or 16 characters.
        /// </summary>
        [ValidateLengthRange(15, 16, ValidationCodes.ValueLengthMismatchGreaterThan)]
        [FieldMaxLength(16)]
        public string AccountNumber;

        [FieldMaxLength(1)]
        int BatchType = 7;

        [FieldMaxLength(12)]
        String Indicator = String.Empty;

        /// <summary>
        /// Both dates are written as six digits, year first.
        /// </summary>
        [FieldMaxLength(6)]
        [FieldFormat(format: "yyMMdd")]
        public DateTime BatchDueDate;

        [FieldMaxLength(6)]
        [FieldFormat(format: "yyMMdd")]
        public DateTime FileDate;
    }
    #endregion
    #region transactions

    [DelimitedRecord(",")]
    internal class KiwibankTransactionLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private int RecordType = 2;

        [FieldMaxLength(16)]
        [ValidateLengthRange(15, 16, ValidationCodes.ValueLengthMismatchGreaterThan)]
        public string AccountNumber;

        [FieldMaxLength(2)]
        [FieldFormat(format: "D2")]
        public int TransactionCode;

        /// <summary>
        /// Valid range is 1 to 999,999,999,999 cents, so a zero amount fails validation.
        /// </summary>
        [FieldFormat(format: "D")]
        [ValidateRange(1, 0.999999999999e12, ValidationCodes.BetweenFormatRequiredValueMustBeBetween)]
        public Int64 AmountInCents = 0;

        [FieldMaxLength(20)]
        [ValidateNotEmpty]
        public String OtherPartyName;

        [FieldMaxLength(1)]
        string OtherPartyAlphaReference = string.Empty;

        [FieldMaxLength(12)]
        public string OtherPartyReference; //OtherPartyAnalysisCode  =/alpha 12

        [FieldMaxLength(12)]
        public string OtherPartyCode; //OtherPartyAnalysisCode  =/alpha =/special 12

        [FieldMaxLength(12)]
        public string OtherPartyParticulars;

        [FieldMaxLength(20)]
        [ValidateNotEmpty]
        public string ThisPartyName;

        [FieldMaxLength(12)]
        public string ThisPartyCode; //OtherPartyAnalysisCode  =/alpha =/special 12

        [FieldMaxLength(12)]
        public string ThisPartyReference;

        [FieldMaxLength(12)]
        public string ThisPartyParticulars;

    }
    #endregion
    #region Footer

    [DelimitedRecord(",")]
    internal class KiwibankTrailerLine : IFileRecord
    {
        [FieldMaxLength(1)]
        private int RecordType = 3;

        /// <summary>
        /// Record type 3 closes the file, and the total must be at least 1 cent.
        /// </summary>
        [FieldFormat(format: "D")]
        [ValidateRange(1, 999999999999999999, ValidationCodes.BetweenFormatRequiredValueMustBeBetween)]
        public Int64 TransactionAmountInCents;

        /// <summary>
        /// Must be between 1 and 999,999 lines, so a batch with no lines fails validation.
        /// </summary>
        [FieldFormat(format: "D")]
        [ValidateRange(1, 999999, ValidationCodes.TransactionCountMustBeLessThanException)]
        public int TransactionCount;

        /// <summary>
        /// FormatHash already produces exactly 11 digits, matching this width.
        /// </summary>
        [FieldMaxLength(11)]
        [FieldFormat(format: "00000000000")]
        public string Hash; 

    }
    #endregion
    #endregion
}
