/*
 * Imports a chart of accounts received from an accountant, one row at a time. ImportData skips
 * blank rows and passes each remaining row through CreateRecord, which rewrites the account type
 * and header-flag columns. ImportData then sends the row as a single record to the master import
 * service and keeps only the validation codes it remaps. CreateRecord reports rejected values
 * through the isHeaderValid and isAcctTypeValid fields, which ImportData reads right after the
 * call for the same row, so the two must run in that order. An exception ends the loop and adds
 * one extra result for the row in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Framework.Profiling;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.ObjectModel.Setup;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    [RegisterProfiledType(typeof(IReceiveFromAccountantService))]
    public class ReceiveFromAccountantService : Service, IReceiveFromAccountantService
    {
        /// <summary>
        /// Collects failures thrown out of the row loop; it is reset at the start of each
        /// ImportData call so an earlier call's errors are not reported again.
        /// </summary>
        List<IValidationResult> _validationResults = new List<IValidationResult>();
        /// <summary>
        /// Written by CreateRecord for the row it last mapped and read back by ImportData for that
        /// row; true when the header column was empty or "H".
        /// </summary>
        bool isHeaderValid = true;
        /// <summary>
        /// Also written by CreateRecord: false when a non-empty account type could not be mapped.
        /// </summary>
        bool isAcctTypeValid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiveFromAccountantService"/> class.
        /// </summary>
        /// <param name="cf">The company file.</param>
        public ReceiveFromAccountantService(ICompanyFile cf) : base(cf) { }

        /// <summary>
        /// The record is matched to these names by position; the fifth and sixth columns have empty
        /// names.
        /// </summary>
        private static readonly IEnumerable<string> Headers = new string[] { "AccountNumber", "AccountName", "IsHeader", "AccountType", string.Empty, string.Empty, "TaxCodeId", "AccountantLinkCode" };

        /// <summary>
        /// Gets the data store cache object
        /// </summary>
        public IDataCache Cache { get; set; }

        public IEnumerable<IImportResult> ImportData(IEnumerable<IEnumerable<string>> rows, bool suppressChanges)
        {
            var settings = new ImportSettings
            {
                Type = ImportExportTypes.Data,
                SubType = ImportExportSubTypes.ReceiveFromAccountant,
                // an account already kept is ignored: skipped (the mode named Ignore is the card imports' adding one)
                DuplicateCheckMode = DuplicateCheckMode.Skip,
                SuppressChanges = suppressChanges
            };

            // One master import service serves every row of the call, and it receives the cache
            // set on this service.
            var masterImportService = ((ICompanyFile)CompanyFile).Application.CreateService<IMasterImportService>(CompanyFile);
            masterImportService.SetCache(Cache);
            var results = new List<IImportResult>();
            // Tracks the row in progress so an exception result can be tied to it; it stays empty
            // if the failure comes before the first row.
            IEnumerable<string> currentRow = new string[0];
            _validationResults = new List<IValidationResult>();

            try
            {
                // Loop through each row and generate the result
                foreach (IEnumerable<string> row in rows.Where(a => a.Any(@field => !string.IsNullOrWhiteSpace(@field))))
                {
                    var errors = new List<IValidationResult>();
                    currentRow = row;
                    // CreateRecord runs while the arguments are built, before the results are
                    // read, so the flag fields reflect this row when they are checked below. Only
                    // the first import result is used, and only codes remapped below reach the
                    // row's errors; every other validation result is dropped.
                    foreach (var e in masterImportService.Import(settings, Headers, new[] { CreateRecord(row) }).FirstOrDefault().ValidationResults)
                    {
                        if (e.Code == ValidationCodes.UnrecognisedColumn)
                        {
                            e.Code = ValidationCodes.ReceiveFromAccountantUnrecognisedColumn;
                            errors.Add(e);
                        }

                        // Any result on AccountNumber, whatever its code, is reported as a missing
                        // account number.
                        if (e.PropertyName == "AccountNumber")
                        {
                            e.Code = ValidationCodes.NoAccountNumber;
                            errors.Add(e);
                        }
                        else if (e.PropertyName == "TaxCodeId")
                        {
                            if (e.Code == ValidationCodes.InvalidTaxCode)
                            {
                                e.Code = ValidationCodes.InvalidTaxCodeId;
                                errors.Add(e);
                            }
                            else if (e.Code == ValidationCodes.ReceiveFromAccountantIncorrectTaxCodeId)
                            {
                                e.Code = ValidationCodes.IncorrectTaxCodeId;
                                errors.Add(e);
                            }
                        }
                    }

                    // Unrecognised header flags and account types become warnings rather than
                    // errors, since CreateRecord already blanked those values.
                    if (!isHeaderValid)
                    {
                        var header = new ValidationResult();
                        header.Code = ValidationCodes.ReceiveFromAccountantIncorrectHeader;
                        header.PropertyName = "IsHeader";
                        header.Severity = Severity.Warning;
                        errors.Add(header);
                    }

                    if (!isAcctTypeValid)
                    {
                        var header = new ValidationResult();
                        header.Code = ValidationCodes.ReceiveFromAccountantIncorrectAccountType;
                        header.PropertyName = "AccountType";
                        header.Severity = Severity.Warning;
                        errors.Add(header);
                    }

                    // The result carries the row as received, not the mapped payload.
                    results.Add(new ImportResult(errors, new Record(row)));
                }
            }
            catch (HuxleyImportException importEx)
            {
                // An import exception replaces anything collected so far, while the other handlers
                // add to it.
                _validationResults = importEx.ValidationResults.ToList();
            }
            catch (HuxleyValidationException e)
            {
                _validationResults.AddRange(e.ValidationResults);
            }
            catch (Exception ex)
            {
                // The message, code, stack trace and inner exception are passed as parameters of a
                // single error result.
                var valResults = new ValidationResult(ValidationCodes.GeneralExceptionMessage, Severity.Error)
                {
                    Parameters = new object[] { ex.Message, ExceptionCodes.GeneralException, ex.StackTrace, ex.InnerException },
                    Severity = Severity.Error
                };
                _validationResults.Add(valResults);
            }

            // Results added before the exception are kept, and the failure adds one more result
            // for currentRow.
            if (_validationResults.Any())
            {
                results.Add(new ImportResult(_validationResults.ToList(), new Record(currentRow)));
            }

            return results;
        }

        /// <summary>
        /// Maps the account type and header flag of a row to the values
        /// expected by the import.
        /// </summary>
        IList<string> CreateRecord(IEnumerable<string> row)
        {
            // Padding to four fields lets the header and type checks index columns 2 and 3 on
            // short rows; longer rows are kept whole.
            var payload = row.ToList();
            while (payload.Count < 4)
            {
                payload.Add(string.Empty);
            }
            isAcctTypeValid = true;

            if (payload.All(string.IsNullOrWhiteSpace))
            {
                return new string[0];
            }

            // Type "C" is resolved by account number: "1-1100" gives Bank, "2-2000" gives Credit
            // Card, and "3-1000" blanks the type with a warning. With no account number, "C"
            // passes through unchanged. Matching is case-sensitive, so "c" is not recognised.
            if (payload[3] == "C")
            {
                if (!string.IsNullOrEmpty(payload[0]))
                {
                    if (payload[0].StartsWith("1"))
                    {
                        payload[3] = "Bank";
                    }
                    else if (payload[0].StartsWith("2"))
                    {
                        payload[3] = "Credit Card";
                    }
                    else
                    {
                        payload[3] = "";
                        isAcctTypeValid = false;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(payload[3]))
            {
                // Any other non-empty type, such as "A", is blanked and flagged, while an empty
                // type stays empty.
                payload[3] = "";
                isAcctTypeValid = false;
            }

            // Only "H" or an empty value is accepted as the header flag; "Y", for instance, is
            // cleared and flagged. Both branches set the field, so each mapped row overwrites the
            // previous row's value.
            if (payload[2] != "H" && !string.IsNullOrEmpty(payload[2]))
            {
                isHeaderValid = false;
                payload[2] = string.Empty;
            }
            else
            {
                isHeaderValid = true;
            }
            return payload;
        }

    }

}
