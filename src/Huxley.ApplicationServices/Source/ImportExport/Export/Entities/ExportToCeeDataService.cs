/*
 * Builds a tilde-delimited text export of the chart of accounts and the journal lines for a date
 * range, returned as one string. ExportToCeeData first writes a CDS1 header line. It then writes
 * one AC line per account, skipping header accounts, the default ParerosCapital account and any
 * current earnings accounts listed in the current fiscal year's profit split. Finally it writes
 * one TR line per journal line in date order. Progress is reported through the
 * ExportToCeeDataProgress event as the instance field count over TOTAL_STEPS, and handler
 * exceptions are swallowed so they cannot stop the export. Registration ties the service to the
 * Huxley product in the Australian compliance region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Utility.Exceptions;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    [RegisterProfiledType( typeof(IExportToCeeDataService), ProductCode.Huxley, ComplianceRegion.Australia )]
    public class ExportToCeeDataService : Service, IExportToCeeDataService
    {
        /// <summary>
        /// Field separator placed between values on each exported line.
        /// </summary>
        private const string DELIMITER = "~";
        /// <summary>
        /// Divisor for progress percentages, computed as count * 100 / TOTAL_STEPS.
        /// </summary>
        private const int TOTAL_STEPS = 3;
        private ISAPICompanyFile _companyFile;

        public ExportToCeeDataService( ICompanyFile cf )
            : base( cf )
        {
            _companyFile = CompanyFile;
        }

        /// <summary>
        /// Progress event
        /// </summary>
        public event ExportToCeeDataProgress ExportToCeeDataProgress;

        /// <summary>
        /// On export to cee data progress
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnExportToCeeDataProgress( ExportToCeeDataEventArgs e )
        {
            if ( ExportToCeeDataProgress != null )
            {
                try
                {
                    ExportToCeeDataProgress( this, e );
                }
                catch
                {
                    // Do nothing, raising a progress event shouldn't abort the export process
                }
            }
        }

        /// <summary>
        /// Progress counter held on the instance: it starts at 1, becomes 3 after the header and 10
        /// before the journal loop. ExportToCeeData does not reset it, so a second call on the same
        /// instance begins at 10.
        /// </summary>
        int count = 1;

        /// <summary>
        /// Export to cee data.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="jrnlType"></param>
        /// <returns></returns>
        public string ExportToCeeData( DateTime startDate, DateTime endDate, string jrnlType )
        {
            // The header line reads CDS1~company name~start~end, with both dates written as
            // day/month/two-digit year and ended by \r\n.
            string fileText = string.Format( "CDS1{0}{1}{0}{2}{0}{3}\r\n", DELIMITER,
                                             _companyFile.Company.CompanyName, startDate.ToString( "dd/MM/yy" ),
                                             endDate.ToString( "dd/MM/yy" ) );

            if ( ExportToCeeDataProgress != null )
            {
                try
                {
                    // With count at 1 this reports 1 * 100 / 3 = 33 by integer division.
                    ExportToCeeDataProgress( this, new ExportToCeeDataEventArgs( ( count * 100 ) / TOTAL_STEPS ) );
                }
                catch
                {
                    // Do nothing, raising a progress event shouldn't abort the export process
                }
            }
            // count becomes 3, so every progress event raised during the account loop reports 3 *
            // 100 / 3 = 100.
            count += 2;

            var defaultAccountsService = _companyFile.DefaultAccountSettingsService;
            // The id of the ParerosCapital default account is kept so that account can be left out
            // of the AC lines below.
            int? parerosCapitalAccountId = defaultAccountsService.GetDefaultAccount( DefaultAccountSettingType.ParerosCapital ).AccountId;


            
            var profitSplit = CompanyFile.Application.CreateService<IProfitSplitContainerService>( CompanyFile ).GetProfitSplitForCurrentFiscalYear();
            

            var currentEarningsAccountIds = new List<int?>();
            
            // Current earnings accounts are excluded only when the current fiscal year has a
            // profit split whose company type is not None; otherwise the list stays empty and
            // excludes nothing.
            if ( null != profitSplit && profitSplit.CompanyType != ProfitSplitCompanyType.None )
            {
                currentEarningsAccountIds = profitSplit.ProfitSplitAllocations.Select( a => a.CurrentEarningsAccountRecordId ).ToList();
            }
          
            var accountExportService = _companyFile.Application.CreateService<IAccountPresentationExportService>( _companyFile );
            var accountDetails = accountExportService.GetAllItems();
            if ( accountDetails != null )
            {
                foreach ( var account in accountDetails )
                {
                    // Header accounts, flagged with H, produce no AC line but still raise a
                    // progress event.
                    if ( account.IsHeader != "H" )
                    {
                        // A new account service is created per account, and the account is looked
                        // up by its number. One that is not found, or that is the capital or a
                        // current earnings account, is skipped. Written lines look like
                        // AC~number~name.
                        var storedAccount = _companyFile.Application.CreateService<IAccountService>( _companyFile ).GetAccountByIdentifier( account.AccountNumber );
                        if ( ( storedAccount != null ) && ( parerosCapitalAccountId != storedAccount.Id ) && ( !currentEarningsAccountIds.Contains( storedAccount.Id ) ) )
                        {
                            fileText = string.Format( "{0}AC{1}{2}{1}{3}\r\n", fileText, DELIMITER, account.AccountNumber, account.AccountName );
                        }
                    }

                    OnExportToCeeDataProgress( new ExportToCeeDataEventArgs( ( count * 100 ) / TOTAL_STEPS ) );
                }
            }

            // From here every journal line reports 10 * 100 / 3 = 333.
            count = 10;
            var journalExportService = _companyFile.Application.CreateService<ITransactionJournalPresentationExportService>( _companyFile );
            // Journal lines are fetched for the date range and journal type, then written oldest
            // first.
            var journalDetails = journalExportService.GetItems( startDate, endDate, jrnlType );

            if ( journalDetails != null )
            {
                foreach ( var journal in journalDetails.OrderBy( x => x.DateOccurred ) )
                {
                    // The reference is the date as yyMMdd followed by the journal line id, or the
                    // date alone when there is no id.
                    string reference = journal.DateOccurred.ToString( "yyMMdd" ) +
                                       ( journal.JournalLineId.HasValue ? journal.JournalLineId.Value.ToString() : string.Empty );

                    string eventId = journal.EventId;
                    // Event ids longer than seven characters are shortened. The first digit is
                    // removed by shifting the later characters left, which doubles the last
                    // character, and the result is cut to seven: "ABC12345" shifts to "ABC23455"
                    // and is cut to "ABC2345". An id with no digit at all ends as an empty string,
                    // since eventId is cleared before the search.
                    if ( eventId.Length > 7 )
                    {
                        char[] eventIdChars = eventId.ToCharArray();
                        eventId = string.Empty;
                        for ( int i = 0; i < eventIdChars.Length; i++ )
                        {
                            if ( Char.IsDigit( eventIdChars[i] ) )
                            {
                                for ( int j = i; j < eventIdChars.Length; j++ )
                                {
                                    if ( ( j + 1 ) <= eventIdChars.Length - 1 )
                                    {
                                        eventIdChars[j] = eventIdChars[j + 1];
                                    }
                                }

                                for ( int k = 0; k < eventIdChars.Count(); k++ )
                                {
                                    eventId += eventIdChars[k];
                                }

                                eventId = eventId.Remove( 7, eventId.Length - 7 );
                                break;
                            }
                        }
                    }

                    // Amounts keep up to six decimals with no group separator; a missing amount is
                    // written as "0".
                    string amount = journal.Amount.HasValue ? journal.Amount.Value.ToString( "############.######" ) : "0";

                    // Credit lines get a leading minus, so a credit of 1250.5 exports as
                    // "-1250.5". The line then reads TR~reference~date~account~event
                    // id~amount~~memo~. A hyphen is inserted after the first character of the
                    // account id ("12000" becomes "1-2000"), the field after the amount is left
                    // empty, and the memo is cut to 60 characters.
                    amount = journal.IsCredit == "Y" ? "-" + amount : amount;

                    // FY2017 BUG-200852 - Limit memo field to 60 chars, the system default of memo fields
                    fileText += "TR" + DELIMITER + reference + DELIMITER + journal.DateOccurred.ToString( "dd/MM/yy" ) + DELIMITER
                                + journal.AccountId.Insert( 1, "-" ) + DELIMITER + eventId + DELIMITER + amount + DELIMITER + DELIMITER
                                + (journal.Memo==null ? string.Empty :
                                   journal.Memo.Length > 60 ? journal.Memo.Substring( 0, 60 ) : journal.Memo ) +  DELIMITER + "\r\n";

                    OnExportToCeeDataProgress( new ExportToCeeDataEventArgs( ( count * 100 ) / TOTAL_STEPS ) );
                }
            }

            // The whole export is returned as one string; nothing is written to disk here.
            return fileText;
        }
    }
}
