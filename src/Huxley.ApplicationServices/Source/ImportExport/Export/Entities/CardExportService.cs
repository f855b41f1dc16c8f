/*
 * Exports card records through the generic export service, supplying a card formatter and
 * rewriting the field text of the first exported record before output. FormatProperties walks
 * every column mapping, reads the raw text in that column and replaces it in place. Multi-line
 * addresses are split across separate line columns, numeric codes for delivery, status, pay and
 * category settings become single letters, decimals are reformatted to fixed patterns, dates go
 * through the base short-date helper and some identifiers are upper-cased. Columns whose property
 * is not listed, and codes that no case matches, keep their raw text. A private helper translates
 * invoice layout codes, and another looks up a custom list value by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Events;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Container;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Utility.Exceptions;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Core.Extensions;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Security.API.Services;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    /// <summary>
    /// CW 7.0 - card export service that exports all cards in the company file
    /// </summary>
    [RegisterProfiledType( typeof(ICardExportService) )]
    [EndpointContract( typeof(ICardExportService) )]
    public class CardExportService : ExportService<ICardDetail, ICardPresentationExportService>, ICardExportService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cf"></param>
        public CardExportService( ICompanyFile cf )
            : base( cf )
        {
        }

        /// <summary>
        /// Get formatter
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IExportFormatter<ICardDetail> GetFormatter( object[] parameters )
        {
            // A new card formatter is built on every call from the service's company file; the
            // parameters array is not used.
            return new CardExportFormatter( CompanyFile );
        }

        /// <summary>
        /// Replace specific properties with formatted values
        /// </summary>
        /// <param name="records"></param>
        /// <param name="mappings"></param>
        /// <param name="isHeader"> </param>
        protected override void FormatProperties( IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader )
        {
            // Only the first record is rewritten; any further records in the sequence are left as
            // they came.
            var theRecord = records.FirstOrDefault();
            // Address fields hold every address line in one string separated by
            // Environment.NewLine (\r\n on Windows), so each AddressNLineK column is filled by
            // splitting that string and keeping the Kth piece.
            var toSplit = new[] { Environment.NewLine };
            // This is the column of the PayBasis mapping, or -1 when no mapping has that property;
            // HourlyRate uses it to choose its number of decimals.
            int payBasisColumnNumber = mappings.Any( x => x.Property == "PayBasis" ) ? mappings.First( x => x.Property == "PayBasis" ).ColumnNumber : -1;

            foreach ( var mapping in mappings )
            {
                // The raw text is read before this mapping changes the column, so each case
                // converts from the value as it stood at that point.
                string recordText = theRecord.Fields[mapping.ColumnNumber];
                // Inside this switch, continue leaves the column as it is and moves on to the next
                // mapping; break ends the case after the column has been written.
                switch ( mapping.Property )
                {
                    case "Address1Line1":
                    case "Address2Line1":
                    case "Address3Line1":
                    case "Address4Line1":
                    case "Address5Line1":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        // RemoveEmptyEntries drops blank lines, so "12 High St\r\n\r\nSuite 4"
                        // yields two pieces and Line1 takes the first. Text made only of newlines
                        // yields no pieces and is kept unchanged.
                        if ( recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).Count() >= 1 )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).ElementAtOrDefault( 0 );
                        }
                        else
                        {
                            theRecord.Fields[mapping.ColumnNumber] = recordText;
                        }
                        break;

                    case "Address1Line2":
                    case "Address2Line2":
                    case "Address3Line2":
                    case "Address4Line2":
                    case "Address5Line2":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        // Continuing that example, Line2 gets "Suite 4" while Line3 and Line4 get
                        // an empty string, because a missing piece clears the column instead of
                        // keeping the full address.
                        if ( recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).Count() >= 2 )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).ElementAtOrDefault( 1 );
                        }
                        else
                        {
                            theRecord.Fields[mapping.ColumnNumber] = string.Empty;
                        }
                        break;

                    case "Address1Line3":
                    case "Address2Line3":
                    case "Address3Line3":
                    case "Address4Line3":
                    case "Address5Line3":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        if ( recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).Count() >= 3 )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).ElementAtOrDefault( 2 );
                        }
                        else
                        {
                            theRecord.Fields[mapping.ColumnNumber] = string.Empty;
                        }
                        break;

                    case "Address1Line4":
                    case "Address2Line4":
                    case "Address3Line4":
                    case "Address4Line4":
                    case "Address5Line4":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        if ( recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).Count() >= 4 )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = recordText.Split( toSplit, StringSplitOptions.RemoveEmptyEntries ).ElementAtOrDefault( 3 );
                        }
                        else
                        {
                            theRecord.Fields[mapping.ColumnNumber] = string.Empty;
                        }
                        break;

                    case "LayoutType":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        // Layout codes -1 to 4 become letters through GetInvoiceLayoutById; any
                        // other code clears the column because the helper returns an empty string.
                        theRecord.Fields[mapping.ColumnNumber] = GetInvoiceLayoutById( recordText );
                        break;

                    case "DateOfBirth":
                    case "StartDate":
                    case "TerminationDate":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        // DateTime.Parse uses the current culture, so the stored text must be in a
                        // form that culture reads; the parsed date is then re-rendered by the base
                        // class's GetShortDateString.
                        theRecord.Fields[mapping.ColumnNumber] = GetShortDateString( DateTime.Parse( recordText ) );
                        break;

                    // There is no empty check here: empty text, like any code other than 0 to 3,
                    // matches no case and is left as it is. Codes 0, 1, 2 and 3 become A, P, E and
                    // B.
                    case "DeliveryType":
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "A";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "P";
                                break;
                            case "2":
                                theRecord.Fields[mapping.ColumnNumber] = "E";
                                break;
                            case "3":
                                theRecord.Fields[mapping.ColumnNumber] = "B";
                                break;
                        }
                        break;

                    case "PayslipDelivery":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        // The letters differ from DeliveryType for the same numbers: 0 is P, 1 is
                        // E, 2 is B and 3 is A.
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "P";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "E";
                                break;
                            case "2":
                                theRecord.Fields[mapping.ColumnNumber] = "B";
                                break;
                            case "3":
                                theRecord.Fields[mapping.ColumnNumber] = "A";
                                break;
                        }
                        break;

                    // Empty rates are written as "0" rather than left blank.
                    case "BillingRate":
                    case "CostPerHour":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                            continue;
                        }
                        // NumberStyles.Any accepts signs, currency symbols, group separators and
                        // parentheses under the current culture. The pattern groups thousands and
                        // keeps up to four decimals, so 1234.5 becomes "1,234.5" and 0.25 becomes
                        // ".25" with no leading zero.
                        theRecord.Fields[mapping.ColumnNumber] = decimal.Parse( recordText, System.Globalization.NumberStyles.Any ).ToString( "####,###,###.####" );
                        // A pattern made only of # digits renders zero as an empty string, so 0.00
                        // would export as blank without this fallback to "0".
                        if ( theRecord.Fields[mapping.ColumnNumber] == string.Empty )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                        }
                        break;

                    case "CreditLimit":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                            continue;
                        }
                        // This uses the same approach as the rates but rounds to two decimals, so
                        // 1234.567 becomes "1,234.57".
                        theRecord.Fields[mapping.ColumnNumber] = decimal.Parse( recordText, System.Globalization.NumberStyles.Any ).ToString( "#,###,###.##" );
                        if ( theRecord.Fields[mapping.ColumnNumber] == string.Empty )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                        }
                        break;

                    // For example, "12 345 678 901" is written as "12345678901".
                    case "ABNNumber":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        //Remove the whitespaces since data-entry only allows numbers
                        theRecord.Fields[mapping.ColumnNumber] = recordText.Replace( " ", string.Empty );
                        break;

                    case "BankValue2":
                    case "BankValue":
                    case "TotalRebates":
                    case "ExtraTax":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                            continue;
                        }
                        // There is no group separator here, so bank and tax figures keep plain
                        // digits: 1234.5 becomes "1234.5".
                        theRecord.Fields[mapping.ColumnNumber] = decimal.Parse( recordText, System.Globalization.NumberStyles.Any ).ToString( "#############.##" );
                        if ( theRecord.Fields[mapping.ColumnNumber] == string.Empty )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                        }
                        break;

                    case "HourlyRate":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                            continue;
                        }
                        // The PayBasis column is only consulted when its mapping exists; a value
                        // of -1 falls to the two-decimal branch.
                        if ( payBasisColumnNumber > 0 )
                        {
                            // This compares against the converted letter H. That letter is present
                            // only when the PayBasis mapping came earlier in mappings and has
                            // already been rewritten; if it comes later, the column still holds
                            // the raw code and the two-decimal branch runs.
                            if ( theRecord.Fields[payBasisColumnNumber] == "H" )
                            {
                                // Hourly pay keeps up to six decimals, so 25.123456 stays
                                // "25.123456", while the other branches round it to "25.12".
                                theRecord.Fields[mapping.ColumnNumber] = decimal.Parse( recordText, System.Globalization.NumberStyles.Any ).ToString( "#############.######" );
                            }
                            else
                            {
                                theRecord.Fields[mapping.ColumnNumber] = decimal.Parse( recordText, System.Globalization.NumberStyles.Any ).ToString( "#############.##" );
                            }
                        }
                        else //Not yet mapped but should still default to # parts
                        {
                            theRecord.Fields[mapping.ColumnNumber] = decimal.Parse( recordText, System.Globalization.NumberStyles.Any ).ToString( "#############.##" );
                        }

                        if ( theRecord.Fields[mapping.ColumnNumber] == string.Empty )
                        {
                            theRecord.Fields[mapping.ColumnNumber] = "0";
                        }
                        break;

                    // Codes 0 and 1 become P and T, and other codes keep their raw text;
                    // EmploymentCategory below uses the same mapping.
                    case "CategoryId":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "P";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "T";
                                break;
                        }
                        break;

                    // Status codes 0 to 3 become F, P, O and C.
                    case "Status":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "F";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "P";
                                break;
                            case "2":
                                theRecord.Fields[mapping.ColumnNumber] = "O";
                                break;
                            case "3":
                                theRecord.Fields[mapping.ColumnNumber] = "C";
                                break;
                        }
                        break;

                    // TerminationMethod codes 0 to 3 become C, N, S and O.
                    case "TerminationMethod":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "C";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "N";
                                break;
                            case "2":
                                theRecord.Fields[mapping.ColumnNumber] = "S";
                                break;
                            case "3":
                                theRecord.Fields[mapping.ColumnNumber] = "O";
                                break;
                        }
                        break;

                    // Pay frequency codes 0 to 4 become W, F, T, M and Q.
                    case "PayFrequency":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "W";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "F";
                                break;
                            case "2":
                                theRecord.Fields[mapping.ColumnNumber] = "T";
                                break;
                            case "3":
                                theRecord.Fields[mapping.ColumnNumber] = "M";
                                break;
                            case "4":
                                theRecord.Fields[mapping.ColumnNumber] = "Q";
                                break;
                        }
                        break;

                    // PayBasis 0 becomes S and 1 becomes H; HourlyRate sees this letter only when
                    // it is processed after this mapping.
                    case "PayBasis":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "S";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "H";
                                break;
                        }
                        break;

                    // These identifiers and text fields are upper-cased using the current
                    // culture's rules.
                    case "StatementText":
                    case "CardNumber":
                    case "AccountName":
                    case "AccountName2":
                    case "AccountName3":
                    case "Text01":
                    case "Text02":
                    case "Text03":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        theRecord.Fields[mapping.ColumnNumber] = recordText.ToUpper();
                        break;

                    case "EmploymentCategory":
                        if ( string.IsNullOrEmpty( recordText ) )
                        {
                            continue;
                        }
                        switch ( recordText )
                        {
                            case "0":
                                theRecord.Fields[mapping.ColumnNumber] = "P";
                                break;
                            case "1":
                                theRecord.Fields[mapping.ColumnNumber] = "T";
                                break;
                        }
                        break;

                    // Notes have no empty check. Each Environment.NewLine is replaced by one space
                    // so the note stays on a single line: "Call first\r\nBack door" becomes "Call
                    // first Back door".
                    case "PaymentNotes":
                    case "Notes":
                        theRecord.Fields[mapping.ColumnNumber] = recordText.Replace( Environment.NewLine, " " );
                        break;
                    // This uses the same 0 to 3 mapping (A, P, E, B) as DeliveryType, but only
                    // when the text is not empty.
                    case "RemittanceMethod":
                        if ( !string.IsNullOrEmpty( recordText ) )
                        {
                            switch ( recordText )
                            {
                                case "0":
                                    theRecord.Fields[mapping.ColumnNumber] = "A";
                                    break;
                                case "1":
                                    theRecord.Fields[mapping.ColumnNumber] = "P";
                                    break;
                                case "2":
                                    theRecord.Fields[mapping.ColumnNumber] = "E";
                                    break;
                                case "3":
                                    theRecord.Fields[mapping.ColumnNumber] = "B";
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Get the description of the custom list value
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string GetCustomListValueById( string id )
        {
            // A custom list value service is created for the company file on each call.
            var service = CompanyFile.Application.CreateService<ICustomListValueService>( CompanyFile );
            // Convert.ToInt32 parses the id text, so text that is not a whole number throws
            // instead of returning empty.
            var result = service.GetItemById( Convert.ToInt32( id ) );
            // An id with no matching item yields an empty string.
            if ( result == null )
            {
                return string.Empty;
            }
            return result.Value;
        }

        /// <summary>
        /// Get the invoice layout
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        private string GetInvoiceLayoutById( string layout )
        {
            // Null or empty layout text falls straight through to the empty result.
            if ( !string.IsNullOrEmpty( layout ) )
            {
                // -1 maps to N, and codes 0 to 4 map to S, I, P, T and M.
                switch ( layout )
                {
                    case "-1":
                        return "N";
                    case "0":
                        return "S";
                    case "1":
                        return "I";
                    case "2":
                        return "P";
                    case "3":
                        return "T";
                    case "4":
                        return "M";
                }
            }
            // This is reached for empty text and for any code outside -1 to 4.
            return string.Empty;
        }

    }
}
