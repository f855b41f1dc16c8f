/*
 * Detects the format of an uploaded bank statement from its first bytes, hands the stream to the
 * matching reader and packages the parsed lines, statement details and reader results into one
 * result. It also marks journal lines as cleared when they match imported statement lines. Both
 * import entry points wrap the bytes in a MemoryStream, sniff it, apply their own accepted-format
 * rules and then call ParseDataFromFile, which relies on the sniffer having rewound the stream.
 * Reconciliation runs through ClearForReconciliation, which must fill the account cache in
 * _accountMap before the matching helpers read it. It then tries a strict rule for each statement
 * line and falls back to matching on amount alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.Core;
using ICompanyFile = VALNEVIK.Huxley.API.Core.ICompanyFile;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    [
        RegisterProfiledType(
            typeof(IStatementImportService),
            ProductCode.Unknown,
            ComplianceRegion.Unknown),
        EndpointContract(typeof(IStatementImportService))
    ]
    public class StatementImportService : Service, IStatementImportService
    {
        public event ImportProgress ImportProgress;

        public StatementImportService(ICompanyFile cf) : base(cf) {}

        /// <summary>
        /// Accepts only OFX (SGML or XML) and QIF; OFC, CSV and Unknown all end in the
        /// unknown-file-type exception, so a file starting with &lt;OFC&gt; is refused here even
        /// though ImportStatement would parse it. Empty data sniffs as Unknown and is refused the
        /// same way.
        /// </summary>
        public IStatementImportFinalResult ImportTransactionsFromFile(byte[] data)
        {
            var ms = new MemoryStream(data);
            // SniffFormat reads up to 1024 bytes and then seeks back to the start, so ms can be
            // passed straight on to a reader that needs the whole file, header included.
            var format = SniffFormat(ms);

            switch (format)
            {
                case BankFileFormat.OFX_SGML:
                case BankFileFormat.OFX_XML:
                case BankFileFormat.QIF:
                    break;
                default:
                    throw new HuxleyServiceException(ExceptionCodes.BankFile_Import_UnknownFileType, "Unknown Import file format.");
            }
            return ParseDataFromFile(format, ms);
        }

        public IStatementImportFinalResult ImportStatement(byte[] data)
        {
            // A null CompanyFile makes both flags false, so a CSV file is then refused as
            // unsupported for the region.
            var isNZCompanyFile = CompanyFile != null && CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand;
            var isAUCompanyFile = CompanyFile != null && CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia;

            var ms = new MemoryStream(data);
            var format = SniffFormat(ms);
            // CSV is the only format gated by region; OFX, OFC and QIF pass here for every company
            // file.
            if (format == BankFileFormat.CSV && !isNZCompanyFile && !isAUCompanyFile)
            {
                throw new HuxleyServiceException(ExceptionCodes.StatementImport_FormatNotSupportedByRegion, "CSV File format not supported in this region.");
            }
            // The region check runs first, so a CSV file outside New Zealand or Australia gets the
            // region error rather than a parse attempt. Unknown covers both unrecognised content
            // and QIF files whose !Type is not Bank, Cash or CCard.
            if (format == BankFileFormat.Unknown)
            {
                throw new HuxleyServiceException(ExceptionCodes.BankFile_Import_UnknownFileType, "Unknown Import file format.");
            }
            return ParseDataFromFile(format, ms);
        }

        /// <summary>
        /// Picks the reader for an already-sniffed format and builds the final result from it. The
        /// results list is handed to the reader and copied only after Lines and
        /// BankStatementInformation have been read, so anything the reader adds while it is built
        /// or read is included. Any exception, including the one for an unmapped format, is
        /// rethrown as a HuxleyServiceException with the reader-error code and the original
        /// exception text appended.
        /// </summary>
        private IStatementImportFinalResult ParseDataFromFile(BankFileFormat format, MemoryStream buffer)
        {
            IBankFormatReader reader;
            IList<IStatementImportResult> results = new List<IStatementImportResult>();

            try
            {
                switch (format)
                {
                    case BankFileFormat.OFX_SGML:
                        reader = new OfxSgmlReader(buffer, results);
                        break;
                    case BankFileFormat.OFC:
                        reader = new OfcReader(buffer, results);
                        break;
                    case BankFileFormat.QIF:
                        reader = new QifReader(buffer, results);
                        break;
                    case BankFileFormat.OFX_XML:
                        reader = new OfxXmlReader(buffer, results);
                        break;
                    case BankFileFormat.CSV:
                        // Only the CSV reader receives CompanyFile; on the ImportStatement path
                        // this is a New Zealand or Australian company file.
                        reader = new CsvReader(buffer, results, CompanyFile);
                        break;
                    default:
                        throw new NotImplementedException("Someone added a format and didn't tell me...!");
                }

                var final = new StatementImportFinalResult
                    {
                        BankStatementLines = reader.Lines().ToList(),
                        BankStatementInformation = reader.BankStatementInformation(),
                        StatementImportResults = results.ToList()
                    };
                return final;
            }
            catch (Exception exception)
            {
                throw new HuxleyServiceException(ExceptionCodes.BankFile_Import_Reader_Error, "UnExpected Bankfile Import Reader Error" +": " + exception);
            }
        }

        /// <summary>
        /// Classifies a stream by matching its first 1024 bytes, decoded as ASCII, against header
        /// patterns in a fixed order: OFX SGML, OFX XML, OFC, QIF and finally CSV. The first hit
        /// wins, so the OFX tests take precedence over the looser tests below them. The stream is
        /// rewound to position 0 before any test, so callers can read it from the start.
        /// </summary>
        private static BankFileFormat SniffFormat(Stream data)
        {
            // Seeking is needed to rewind after the peek; a MemoryStream built over a byte array
            // can both read and seek.
            if (!data.CanRead || !data.CanSeek)
            {
                throw new HuxleyServiceException(ExceptionCodes.InvalidArgument, "Import file format cannot be detected, data Stream doesn't support Seek or Read.");
            }
            // Sniff first 1024 bytes to determine format 
            var byteBuffer = new byte[1024];
            // Only readBytes bytes are decoded, so a file shorter than 1024 bytes yields a shorter
            // string and the unused part of the buffer is ignored.
            var readBytes = data.Read(byteBuffer, 0, 1024);
            data.Seek(0, SeekOrigin.Begin);

            // ASCII decoding turns each byte above 127 into '?', so non-ASCII text cannot trip the
            // control-character tests in the CSV pattern.
            var encoding = System.Text.Encoding.ASCII;
            var charBuffer = new Char[encoding.GetCharCount(byteBuffer, 0, readBytes)];
            encoding.GetDecoder().GetChars(byteBuffer, 0, readBytes, charBuffer, 0);
            var bufferAsString = new String(charBuffer);

            // Test OFX sniffing, syntax is relaxed a bit
            // \S matches anything but a whitespace. 
            var OfxSgmlHeaderFormat = @".*OFXHEADER\S1\d+.*OFXSGML.*VERSION\S1\d+";
            // Matches OFX 1.x SGML headers such as OFXHEADER:100 … DATA:OFXSGML … VERSION:102: one
            // non-whitespace separator, then a value starting with 1. Singleline lets .* span the
            // header's line breaks.
            var OfxSgmlHeader = new System.Text.RegularExpressions.Regex(OfxSgmlHeaderFormat, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (OfxSgmlHeader.IsMatch(bufferAsString))
            {
                return BankFileFormat.OFX_SGML;
            }

            // Matches OFX 2.x XML headers such as OFXHEADER="200" … VERSION="211", where both
            // values must be quoted and start with 2.
            var OfxXmlHeaderFormat = @".*OFXHEADER=\""2\d+.*VERSION=\""2\d+\"".*";
            var OfxXmlHeader = new System.Text.RegularExpressions.Regex(OfxXmlHeaderFormat, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if(OfxXmlHeader.IsMatch(bufferAsString))
            {
                return BankFileFormat.OFX_XML;
            }
            var ofcFormat = ".*<OFC>";
            var ofcHeader = new System.Text.RegularExpressions.Regex(ofcFormat, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // An <OFC> tag anywhere in the sniffed text, in any letter case, marks the file as
            // OFC.
            if (ofcHeader.IsMatch(bufferAsString))
            {
                return BankFileFormat.OFC;
            }
            
            // ! must be escaped; : must NOT be be escaped 
            var qifFormat = @".*\!Type\:";
            var qifHeader = new System.Text.RegularExpressions.Regex(qifFormat, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Once a !Type: marker is seen, the file is either QIF or Unknown: !Type:Invst, for
            // example, returns Unknown here and never reaches the CSV test.
            if(qifHeader.IsMatch(bufferAsString))
            {
                var qifFormatSpecific = @".*\!Type\:(Bank|Cash|CCard).*";
                var qifHeaderSpecific = new System.Text.RegularExpressions.Regex(qifFormatSpecific, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (qifHeaderSpecific.IsMatch(bufferAsString))
                    return BankFileFormat.QIF;
                return BankFileFormat.Unknown;
            }
            // Requires the input to begin with two fields, each ended by a comma, and both on the
            // first line, because fields exclude newlines. A field is either plain text without
            // quotes or a quoted value in which a doubled quote stands for one quote. After those
            // two commas, anything may follow except control characters other than tab, line feed
            // and carriage return. Date,Amount,Memo matches, with Memo as the tail, while
            // Date,Amount fails for lack of a second comma.
            var csvFormat = @"
					^(								# Starting at the beginning of the input...
						(							# Match sequences of...
							(
								""(						# Quote-surrounded..
									[^""\n\000-\010\013\014\016-\x1F]*	# Not: quote, newline or controlChars (not including tabs or line endings)
									|""""				# or a sequence of 2 quote chars
								)*""					# ...zero or more of those, between the quotes
							)
							|[^,""\n\000-\010\013\014\016-\x1F]*	# Or sequences of Not: comma, quote, newline or controlChars (not including tabs or line endings)
						)
						(							# Followed by a comma.
							,
						)
					){2}					# ...finding at least one of these...
					[^\000-\010\013\014\016-\x1F]*$				# And no controlChars (not including tabs or line endings) thereafter, to the end of input.
				";
            // Without Singleline or Multiline, ^ and $ anchor to the whole decoded buffer, and
            // IgnorePatternWhitespace lets the pattern carry its # comments.
            var csvFormatHeader = new System.Text.RegularExpressions.Regex(csvFormat, System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
            var xmlFormat = @".*OFXHEADER.*<OFX>.*";
            var possibleXmlFormat = new System.Text.RegularExpressions.Regex(xmlFormat, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // A CSV match is dropped when the text also has OFXHEADER followed by an <OFX> tag, so
            // OFX files that failed the version checks above end as Unknown rather than CSV.
            if (csvFormatHeader.IsMatch(bufferAsString) && bufferAsString.IndexOf(',') > -1 && !possibleXmlFormat.IsMatch(bufferAsString))
            {
                return BankFileFormat.CSV;
            }
            return BankFileFormat.Unknown;
        }

        /// <summary>
        /// Maps each account id to that account's IsCredit flag from the account summary.
        /// ClearForReconciliation rebuilds it on every call, and IsSameTransaction reads it, so the
        /// map must be filled before any matching runs.
        /// </summary>
        private Dictionary<int, bool> _accountMap;

        /// <summary>
        /// Tests one statement line against one journal line under the given rule, and stays false
        /// for a rule the switch does not handle. Every rule needs equal amounts, and the side test
        /// reduces to journalLine.IsCredit differing from statementLine.IsCredit. For a credit
        /// statement line on a creditor account, stmt_isCr becomes false and the journal side
        /// yields journalLine.IsCredit, so a debit line matches. On a non-creditor account,
        /// stmt_isCr stays true and !journalLine.IsCredit again needs a debit.
        /// </summary>
        private bool IsSameTransaction(MatchingRule matchingRule, IBankStatementLine statementLine, IJournalTransactionLine journalTransactionLine, IJournalLine journalLine)
        {
            var result = false;

            // Neither guard is caught in this class, so a journal line without an account, or with
            // an account missing from the summary, stops the whole ClearForReconciliation run.
            if (!journalLine.AccountId.HasValue)
            {
                throw new HuxleyApplicationException(ExceptionCodes.NotFullyInitialised,
                                                     "IJournalTransactionLine has no AccountId.", journalLine);
            }
            if(!_accountMap.ContainsKey(journalLine.AccountId.Value))
            {
                throw new HuxleyApplicationException(ExceptionCodes.InvalidIdentifier,
                                                     "IJournalTransactionLine has invalid AccountId - no such IAccount.", journalLine.AccountId);
            }

            // A positive amount is a debit IF NOT: the account is a creditor account, in which case positive amount is a credit
            var accountIsCreditor = _accountMap[journalLine.AccountId.Value];
            var stmt_isCr = statementLine.IsCredit;
            if (accountIsCreditor)
            {
                stmt_isCr = !stmt_isCr;
            }

            switch (matchingRule)
            {
                // Needs a non-null EventIdentifier and either a case-insensitive match with the
                // statement reference, or an empty statement reference together with the same
                // calendar date. A transaction without an EventIdentifier never matches under this
                // rule, even when the dates agree.
                case MatchingRule.MatchOnAmountReference:
                    result = (journalTransactionLine.Transaction.EventIdentifier != null
                              && (journalTransactionLine.Transaction.EventIdentifier.Equals(statementLine.Reference,
                                                                                            StringComparison.
                                                                                                CurrentCultureIgnoreCase) || (String.IsNullOrEmpty(statementLine.Reference) && journalTransactionLine.Transaction.DateOccurred.HasValue && (journalTransactionLine.Transaction.DateOccurred.Value.Date == statementLine.Date.Date)))
                              && journalLine.Amount.Value == statementLine.Amount
                              && (accountIsCreditor ? journalLine.IsCredit : !journalLine.IsCredit) == stmt_isCr);

                    break;
                // Only the date part is compared, so time of day is ignored; a transaction without
                // DateOccurred never matches.
                case MatchingRule.MatchOnAmountDate:
                    result = (
                                 journalTransactionLine.Transaction.DateOccurred.HasValue
                                 && journalTransactionLine.Transaction.DateOccurred.Value.Date == statementLine.Date.Date
                                 && journalLine.Amount.Value == statementLine.Amount
                                 && (accountIsCreditor ? journalLine.IsCredit : !journalLine.IsCredit) == stmt_isCr
                    );
                    break;
                case MatchingRule.MatchOnAmount:
                    result = (journalLine.Amount.Value == statementLine.Amount && (accountIsCreditor ? journalLine.IsCredit : !journalLine.IsCredit) == stmt_isCr);
                    break;

            }
            return result;
        }

        /// <summary>
        /// Runs one rule over all candidates and returns trueResult if any match and NoMatch if
        /// none, with the matches in MatchedTransactions. When MatchExact is sought, a second hit
        /// stops the scan and downgrades the result to MatchPartial, so MatchExact always comes
        /// with exactly one line.
        /// </summary>
        private BankStatementMatchingResult TryMatchingTransactions(MatchingRule aMatchingRule, IBankStatementLine statementLine, IEnumerable<IJournalTransactionLine> transactions, out IEnumerable<IJournalTransactionLine> MatchedTransactions, BankStatementMatchingResult trueResult)
        {
            BankStatementMatchingResult result;
            // downgrade to partial if we find ambiguous matches in an exact match.
            var firstMatches = new List<IJournalTransactionLine>();
            foreach (var journalTransactionLine in transactions)
            {
                // A transaction line whose LineNumber is not a valid index into its transaction's
                // JournalLines is skipped.
                if (journalTransactionLine.Transaction.JournalLines.Count > journalTransactionLine.LineNumber)
                {
                    var line = journalTransactionLine.Transaction.JournalLines[journalTransactionLine.LineNumber];
                    if (IsSameTransaction(aMatchingRule, statementLine, journalTransactionLine, line))
                    {
                        firstMatches.Add(journalTransactionLine);
                        if (trueResult == BankStatementMatchingResult.MatchExact && firstMatches.Count > 1)
                        {
                            // all we care about is seeing more than 1.
                            break;
                        }
                    }
                }
            }

            if (trueResult == BankStatementMatchingResult.MatchExact && firstMatches.Count > 1)
            {
                result =  BankStatementMatchingResult.MatchPartial;
            }
            else
            {
                result = firstMatches.Count > 0 ? trueResult : BankStatementMatchingResult.NoMatch;
            }

            // Matches are returned even for MatchPartial, so callers can keep them as candidates.
            MatchedTransactions = firstMatches;
            return result;
        }

        /// <summary>
        /// Credit statement lines are first matched on amount and reference, and debit lines on
        /// amount and date, both seeking MatchExact. Only when that finds nothing is amount alone
        /// tried, and any hit from it is MatchPartial however many lines match. An ambiguous strict
        /// match already returns MatchPartial and skips the fallback.
        /// </summary>
        private BankStatementMatchingResult GetMatchedTransactions(IBankStatementLine sl, IEnumerable<IJournalTransactionLine> transactions, out IEnumerable<IJournalTransactionLine> MatchedTransactions)
        {
            var result = TryMatchingTransactions(sl.IsCredit ? MatchingRule.MatchOnAmountReference : MatchingRule.MatchOnAmountDate, sl, transactions, out MatchedTransactions, BankStatementMatchingResult.MatchExact);

            if(result==BankStatementMatchingResult.NoMatch)
            {
                // Try without Matching on date and details
                result = TryMatchingTransactions(MatchingRule.MatchOnAmount, sl, transactions, out MatchedTransactions, BankStatementMatchingResult.MatchPartial);
            }
            return result;
        }
 
        /// <summary>
        /// Clears journal lines for statement lines with a single exact match and marks those
        /// statement lines Matched. Statement lines with only ambiguous or amount-only matches get
        /// their candidates instead. The whole transactions sequence is scanned again for each
        /// statement line.
        /// </summary>
        public void ClearForReconciliation(IEnumerable<IJournalTransactionLine> transactions, IEnumerable<IBankStatementLine> statementLines)
        {
            // Load up the cache of accounts first.
            var presentationService = CompanyFile.Application.CreateService<IPresentationService>(CompanyFile);
            // Account sides come from this service, so matching cannot start without it.
            if (presentationService == null)
            {
                throw new HuxleyApplicationException(
                    ExceptionCodes.UIDataProviderNotInitialised,
                    "Cannot create IPresentationService.", typeof (IPresentationService));
            }

            var accountSummaries = presentationService.GetAccountSummary().ToList();
            _accountMap = new Dictionary<int, bool>();
            foreach (var acc in accountSummaries)
            {
                // Add throws if the summary lists the same account id twice.
                _accountMap.Add(acc.Id, acc.IsCredit);
            }
            
            
            // Holds the journal lines already claimed, compared by Id, so a journal line marks at
            // most one statement line as Matched.
            var foundTransactions = new List<IJournalLine>();
            foreach (var statementLine in statementLines)
            {
                // can we match anything here? If yes, stop caring. 
                IEnumerable<IJournalTransactionLine> matchedTransactions;
                var result = GetMatchedTransactions(statementLine, transactions, out matchedTransactions);
                // MatchExact carries a single matched line, because TryMatchingTransactions
                // downgrades two or more exact hits to partial.
                if (result == BankStatementMatchingResult.MatchExact)
                {
                    // This will usually be one IJournalTransactionLine... except when slip total with multiple lines, then everything's ambiguous again.
                    foreach (var matchedTransaction in matchedTransactions)
                    {
                        var journalTransactionLine = matchedTransaction.Transaction.JournalLines[matchedTransaction.LineNumber];
                        // Cleared is set before the duplicate check, so a journal line claimed by
                        // an earlier statement line stays cleared, and the later statement line
                        // does not get Matched set here.
                        journalTransactionLine.Cleared = true;
                        if (foundTransactions.Any(t => t.Id == journalTransactionLine.Id))
                        {
                            continue;
                        }
                        statementLine.Matched = true;
                        foundTransactions.Add(journalTransactionLine);
                    }
                }
                else if (result == BankStatementMatchingResult.MatchPartial)
                {
                    // A partial result only records the candidates and clears nothing; NoMatch
                    // leaves the statement line untouched.
                    statementLine.PartialMatchedTransactions = matchedTransactions;
                }
            }
        }
    }
}
