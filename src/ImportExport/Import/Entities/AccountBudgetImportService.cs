/*
 * Imports monthly budget figures onto accounts that already exist, reading tabular rows that the
 * budget formatter turns into records. ImportData stores per-run state (formatter, mappings, mode,
 * identify-by), checks the column mapping and the import option, then takes each record in turn:
 * it runs the raw-record rules from AddImportRules, looks up the account, applies the values
 * through the formatter, runs business-object validation and saves only when no error result
 * exists. The rule methods read the current record through the shared _records, _mappings and Mode
 * fields, so they depend on ImportData having set those for the record being checked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Communication;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Collections;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.DataAccessLayer;
using VALNEVIK.Huxley.API.DataAccessLayer.DataObjects;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enumerations;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using IValidationResult = VALNEVIK.Huxley.API.Core.Validation.IValidationResult;
using ValidationResult = VALNEVIK.Huxley.ValidationFramework.ValidationResult;
using ImportAction = VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation.ImportAction;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// Registered as the IAccountBudgetImportService implementation; only updates of existing
	/// accounts are accepted, as the constructor sets the acceptable mode and identify-by values
	/// that VerifyImportOption checks.
	/// </summary>
	[RegisterProfiledType(typeof(IAccountBudgetImportService))]
	public sealed class AccountBudgetImportService : ValidatingImportService<IAccount>, IAccountBudgetImportService
    {
        /// <summary>
        /// Property names act both as rule keys and as mapping lookups, so each must equal a
        /// PropertyMapping.Property value exactly for GetRecordValue to find its column.
        /// </summary>
        private static readonly string PROPERTY_ACCOUNTNUMBER = "AccountNumber";
        /// <summary>
        /// Twelve this-year and twelve next-year period names. CheckForExistingBudgetValues strips
        /// the prefix to get the period, so "Budgets.ThisYearPeriod7" yields period 7.
        /// </summary>
        private static readonly string PROPERTY_THISYEAR_PERIOD01 = "Budgets.ThisYearPeriod1";
        private static readonly string PROPERTY_THISYEAR_PERIOD02 = "Budgets.ThisYearPeriod2";
        private static readonly string PROPERTY_THISYEAR_PERIOD03 = "Budgets.ThisYearPeriod3";
        private static readonly string PROPERTY_THISYEAR_PERIOD04 = "Budgets.ThisYearPeriod4";
        private static readonly string PROPERTY_THISYEAR_PERIOD05 = "Budgets.ThisYearPeriod5";
        private static readonly string PROPERTY_THISYEAR_PERIOD06 = "Budgets.ThisYearPeriod6";
        private static readonly string PROPERTY_THISYEAR_PERIOD07 = "Budgets.ThisYearPeriod7";
        private static readonly string PROPERTY_THISYEAR_PERIOD08 = "Budgets.ThisYearPeriod8";
        private static readonly string PROPERTY_THISYEAR_PERIOD09 = "Budgets.ThisYearPeriod9";
        private static readonly string PROPERTY_THISYEAR_PERIOD10 = "Budgets.ThisYearPeriod10";
        private static readonly string PROPERTY_THISYEAR_PERIOD11 = "Budgets.ThisYearPeriod11";
        private static readonly string PROPERTY_THISYEAR_PERIOD12 = "Budgets.ThisYearPeriod12";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD01 = "Budgets.NextYearPeriod1";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD02 = "Budgets.NextYearPeriod2";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD03 = "Budgets.NextYearPeriod3";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD04 = "Budgets.NextYearPeriod4";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD05 = "Budgets.NextYearPeriod5";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD06 = "Budgets.NextYearPeriod6";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD07 = "Budgets.NextYearPeriod7";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD08 = "Budgets.NextYearPeriod8";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD09 = "Budgets.NextYearPeriod9";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD10 = "Budgets.NextYearPeriod10";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD11 = "Budgets.NextYearPeriod11";
        private static readonly string PROPERTY_NEXTYEAR_PERIOD12 = "Budgets.NextYearPeriod12";

        /// <summary>
        /// Built anew at the start of each ImportData run, so formatter state is not shared between
        /// runs.
        /// </summary>
        private IEntityFormatter<IAccount> _formatter;
        /// <summary>
        /// Holds the current record only; rules and GetRecordValue read its first element.
        /// </summary>
        private IEnumerable<IRecord> _records;
        /// <summary>
        /// Column mappings for the whole run; GetRecordValue finds a property's column number here.
        /// </summary>
        private IEnumerable<PropertyMapping> _mappings;
        /// <summary>
        /// Results for the current record only. It is replaced for each record, and
        /// OnWarningsRaised appends to whichever list is current.
        /// </summary>
        private List<IValidationResult> _validationResults;

		/// <summary>
		/// Set from the settings in ImportData and reset to 0 in its finally block;
		/// CheckForExistingBudgetValues only does its check when this is UpdateOnly.
		/// </summary>
		private DuplicateCheckMode Mode { get; set; }

        private IdentifyBy IdentifyBy { get; set; }

        /// <summary>
        /// Used as a filter in GetProperties, where 0 lets properties from every key group through.
        /// </summary>
        private int KeyGroup { get; set; }

        /// <summary>
        /// Limits the accepted options to Update mode and identification by identifier; any other
        /// choice makes VerifyImportOption throw before a record is read.
        /// </summary>
        public AccountBudgetImportService(ICompanyFile cf): base(cf)
        {
            AcceptableMode = DuplicateCheckMode.Update;
            AcceptableIdentifyBy = IdentifyBy.IdentifyByIdentifier;
        }

        /// <summary>
        /// Builds a new formatter on each read to report its record format.
        /// </summary>
        public override ImportExportRecordFormat RecordFormat => GetFormatter().RecordFormat;

        private IEntityFormatter<IAccount> GetFormatter()
        {
            return new AccountBudgetFormatter(Cache);
        }

	    /// <summary>
	    /// Lists the importable budget properties. A property is kept only when it can be imported,
	    /// has a label, matches the key group (or KeyGroup is 0), and its product and region are
	    /// NotSpecified or equal to the company file's, and its attribute name starts with
	    /// "Budgets_". Results are ordered by attribute.
	    /// </summary>
	    public override IEnumerable<IImportExportPropertyInfo> GetProperties()
	    {
		    var productCode = CompanyFile.ProductProfile.ProductCode;
		    var region = CompanyFile.ProductProfile.ComplianceRegion;

		    return from ie in typeof(IAccount).GetImportExportAttributes()
				    where ie.CanImport && !string.IsNullOrEmpty(ie.Label)
					    && (KeyGroup == 0 || ie.KeyGroup == KeyGroup)
					    && (ie.Product == ProductCode.NotSpecified || ie.Product == productCode)
					    && (ie.Region == ComplianceRegion.NotSpecified || ie.Region == region)
						 && ie.Attribute.ToString().StartsWith("Budgets_")
				    select new ImportExportPropertyInfo(ie)
						into x
					orderby x.Attribute
					select x;
	    }

	    /// <summary>
	    /// Because this is an iterator, nothing here runs until the caller enumerates the results,
	    /// and each record is validated and saved only as its result is requested.
	    /// </summary>
	    public override IEnumerable<IImportResult> ImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings,
            IEnumerable<IEnumerable<string>> rows)
        {
            try
            {
                _formatter = GetFormatter();
                _mappings = mappings;
                // Recorded before validation so that base-class logic can tell Premier-format
                // files apart.
                IsPremierFileFormat = settings.FileVersion == ImportFileVersion.Premier;
                Mode = settings.DuplicateCheckMode;
                IdentifyBy = settings.IdentifyBy;

                // Mapping checks run first, so missing mandatory columns stop the run before any
                // record is processed.
                VerifyPropertyMappings(settings, mappings);
                // Throws for an unaccepted mode or identify-by value, ending the whole run rather
                // than failing a single record.
                VerifyImportOption();

                foreach (var record in _formatter.GetRowsToRecords(rows))
                {
                    // A fresh list per record keeps one record's messages out of another's result.
                    _validationResults = new List<IValidationResult>();

                    try
                    {
                        // Must be set before validation because the rule methods read the record
                        // through this field.
                        _records = record;
                        // No entity is passed because the account has not been looked up yet; the
                        // rules work only on the raw field values.
                        _validationResults.AddRange(PerformImportDataValidation(null));

                        // Only Error severity blocks the import. Warnings, such as an amount
                        // replaced with 0.00 by IsCurrency, let the record go on.
                        if (_validationResults.Count(x => x.Severity == Severity.Error) == 0)
                        {
                            var account = GetAccount();

                            if (account == null)
                            {
                                // Thrown inside the try, so the catch below turns it into this
                                // record's result and the loop moves on to the next record.
                                throw new HuxleyImportException(
                                    new ValidationResult(ValidationCodes.ItemNotFound, Severity.Error));
                            }

                            // The formatter copies the mapped budget values onto the account,
                            // taking the current Mode into account.
                            var newAccount = SetEntity(account);
                            _validationResults.AddRange(PerformImportObjectValidation(newAccount));

                            if (_validationResults.Count(x => x.Severity == Severity.Error) == 0)
                            {
                                // Saved only when neither validation pass has produced an error.
                                AccountService.UpdateItem(newAccount);
                            }
                        }
                    }
                    catch (HuxleyImportException ex)
                    {
                        // Replaces any results gathered so far with the exception's own results.
                        _validationResults = ex.ValidationResults.ToList();
                    }
                    catch (HuxleyValidationException ex)
                    {
                        // Validation exceptions add to the results already gathered rather than
                        // replacing them.
                        _validationResults.AddRange(ex.ValidationResults);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a record with no account-number mapping in
                        // GetAccount, becomes an OperationFailed error that carries the exception
                        // message.
                        _validationResults.Add(new ValidationResult(ValidationCodes.OperationFailed, Severity.Error)
                        {
                            Parameters = new object[] { ex.Message, ExceptionCodes.OperationFailure }
                        });
                    }

                    // A result is returned for every record, failed or not, together with the
                    // record that was processed.
                    yield return new ImportResult(_validationResults, _records);
                }
            }
            finally
            {
                // Runs when enumeration finishes or the enumerator is disposed, clearing the
                // options so they do not carry over into the next run.
                Mode = 0;
                IdentifyBy = 0;
            }
        }

        /// <summary>
        /// The account number gets one error rule. Each of the 24 budget fields gets an
        /// existing-value check at Error severity and a currency check at Warning severity.
        /// </summary>
        protected override void AddImportRules()
        {
            ImportValidationManager.AddImportRule(IsValidAccountNumber, Severity.Error, PROPERTY_ACCOUNTNUMBER);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD01);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD02);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD03);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD04);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD05);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD06);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD07);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD08);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD09);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD10);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD11);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_THISYEAR_PERIOD12);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD01);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD02);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD03);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD04);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD05);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD06);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD07);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD08);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD09);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD10);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD11);
            ImportValidationManager.AddImportRule(CheckForExistingBudgetValues, Severity.Error, PROPERTY_NEXTYEAR_PERIOD12);

            // Warning severity means a bad amount is replaced rather than rejected, so the record
            // can still be imported.
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD01);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD02);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD03);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD04);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD05);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD06);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD07);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD08);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD09);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD10);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD11);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_THISYEAR_PERIOD12);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD01);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD02);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD03);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD04);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD05);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD06);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD07);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD08);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD09);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD10);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD11);
            ImportValidationManager.AddImportRule(IsCurrency, Severity.Warning, PROPERTY_NEXTYEAR_PERIOD12);
		}

        /// <summary>
        /// Checks the account number and normalises it through the ref parameter. Every failure
        /// blanks the value and sets a code. Example for numeric numbers: "1-2100" has its hyphen
        /// at index 1 removed to give "12100", which is five digits and parses, and its first digit
        /// 1 must be a defined AccountType value. "12-100" keeps its hyphen and, at six characters,
        /// is too long.
        /// </summary>
        private bool IsValidAccountNumber(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "";
                e.Result.Code = ValidationCodes.NoAccountNumberEntered;

                return false;
            }

            // Alphanumeric identifiers skip the numeric checks and are only limited to ten
            // characters.
            if (!AccountLookupHelper.UsingAlphaAccountIdentifierFlag(CompanyFile))
            {
                if (value.IndexOf("-") == 1)
                {
                    value = value.Remove(1, 1);
                }

                if (value.Length > 5)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.AccountNumberIsTooLong;

                    return false;
                }

                int accountNumber;

                if (!int.TryParse(value, out accountNumber))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.AccountNumberIsNotNumeric;

                    return false;
                }

                // The first digit is the header identifier and must be a defined AccountType
                // value.
                var headerIdentifier = Convert.ToInt32(value.Substring(0, 1));

                if (!Enum.IsDefined(typeof(AccountType), headerIdentifier))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.InvalidAccountNumber;

                    return false;
                }
            }
            else
            {
                if (value.Length > 10)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.AccountNumberIsTooLong;

                    return false;
                }
            }

            // The lookup uses the normalised value, so "1-2100" and "12100" find the same account.
            var account = GetAccountByIdentifier(value);

            if (account == null)
            {
                value = "";
                e.Result.Code = ValidationCodes.ImportedCodeDoesNotExist;

                return false;
            }

            // A header account fails only when the record carries mapped budget values; unlike the
            // other failures, the value is not blanked.
            if (account.IsHeader && AccountBudgetFormatter.HasMappedValues(_mappings, _records.FirstOrDefault()))
            {
                e.Result.Code = ValidationCodes.ImportHeaderAccount;
                e.Result.Severity = Severity.Error;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects a budget field whose account already has a stored budget for that month, but
        /// only in UpdateOnly mode. Any other mode passes at once.
        /// </summary>
        private bool CheckForExistingBudgetValues(ref string value, ImportRuleArgs e)
        {
            // The property name decides the year: names with "ThisYear" use the current financial
            // year and all others use the next one.
            bool currentFY = e.Rule.PropertyName.Contains("ThisYear") ? true : false;
            // Stripping both prefixes leaves the period digits, for example
            // "Budgets.NextYearPeriod12" gives 12.
            int? period = e.Rule.PropertyName.Replace("Budgets.ThisYearPeriod", string.Empty).Replace("Budgets.NextYearPeriod", string.Empty).ToInteger();

            if (Mode != DuplicateCheckMode.UpdateOnly)
            {
                return true;
            }

            // The account number is read again from the record, with an empty default when it is
            // not mapped.
            var accountNumber = GetRecordValue(PROPERTY_ACCOUNTNUMBER, string.Empty);
            
            var account = GetAccountByIdentifier(accountNumber);

            // An unknown account passes here because IsValidAccountNumber already reports that
            // case.
            if (account == null)
            {
                return true;
            }

            if (CheckIfBudgetExists(account, currentFY, period))
            {
                e.Result.Code = ValidationCodes.ImportedRecordAlreadyExists;
                e.Result.Severity = Severity.Error;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the common currency rule. On failure it swaps in "0.00" and sets the
        /// default-for-restricted-field code, so the field imports as zero and only a warning
        /// results.
        /// </summary>
        private bool IsCurrency(ref string value, ImportRuleArgs e)
        {
            if (!CommonImportRules.IsCurrency(ref value, e))
            {
                e.Result.Code = ValidationCodes.DefaultForRestricedImportField;
                value = "0.00";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a financial year and period to a calendar month and asks the budget service whether
        /// a stored row exists. Example: with a financial year starting in month 7 of year Y,
        /// period 1 is month 7 of Y and period 7 (AddMonths(6)) is month 1 of Y+1; next-year
        /// periods add one more year.
        /// </summary>
        private bool CheckIfBudgetExists(IAccount account, bool currentFY, int? period)
        {
            if (account == null)
            {
                return false;
            }

			var financialYear = currentFY ? CompanyFile.AccountingProperties.StartOfFinancialYear : CompanyFile.AccountingProperties.StartOfFinancialYear.AddYears(1);
            // period.Value throws if the property name gave no number, so period names must end in
            // digits.
            var year = financialYear.AddMonths(period.Value - 1).Year;
            var month = financialYear.AddMonths(period.Value - 1).Month;

            var key = new AccountBudgetKey(account.Id, year, month);
			var accountBudgetService = CompanyFile.Application.CreateService<IAccountBudgetService>(CompanyFile);

            // IsNew being false means the key matched a stored budget row.
            if (!accountBudgetService.GetItemByKey(key).IsNew)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the registered import rules against the current raw record as an update action.
        /// </summary>
        private IEnumerable<IValidationResult> PerformImportDataValidation(IAccount entity)
        {
            return ValidateRawRecord(ImportAction.Update, _records, _mappings, entity);
        }

        /// <summary>
        /// Validates the account after the formatter has applied the values, before it is saved.
        /// </summary>
        private IEnumerable<IValidationResult> PerformImportObjectValidation(IAccount entity)
        {
            return ValidateBusinessObject(ImportAction.Update, entity);
        }

        /// <summary>
        /// Throws an import exception with one error for each code given, or a single AccountNotNew
        /// error when no codes are passed; each result carries the entity.
        /// </summary>
        private void RejectItem(IAccount entity, params ValidationCodes[] extraCodes)
        {
            var messages = new List<IValidationResult>();
            if (extraCodes == null || extraCodes.Length == 0)
            {
                messages.Add(new ValidationResult(ValidationCodes.AccountNotNew, Severity.Error)
                {
                    BusinessObject = entity,
                    Severity = Severity.Error
                });
            }
            else
            {
                foreach (var extraCode in extraCodes)
                {
                    messages.Add(new ValidationResult(extraCode, Severity.Error)
                    {
                        BusinessObject = entity,
                        Severity = Severity.Error
                    });
                }
            }
            throw new HuxleyImportException(messages);
        }

        /// <summary>
        /// Delegates to the formatter with the current record, mappings, mode and company file.
        /// </summary>
        private IAccount SetEntity(IAccount account)
        {
            return _formatter.SetEntity(account, _records, _mappings, Mode, CompanyFile);
        }

        /// <summary>
        /// Reports each property that is mandatory, or required by the chosen identify-by option,
        /// whose label is missing from the file headers, as a MissingMandatoryField error naming
        /// the label and attribute.
        /// </summary>
        private IEnumerable<IValidationResult> GetMandatoryPropertiesValidations(ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            var requiredProperties = GetRequiredProperties(settings.IdentifyBy);
            return GetProperties().Where(p => (p.IsMandatory || requiredProperties.Contains(p.Label)) && !headers.Contains(p.Label))
                                  .Select(p => new ValidationResult(ValidationCodes.MissingMandatoryField, Severity.Error)
                                  {
                                      PropertyName = p.Label,
                                      Parameters = new object[] { p.Attribute }
                                  });
        }

        /// <summary>
        /// Hands the mandatory-column check to the base class as its only mapping validator.
        /// </summary>
        protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>> GetMappingValidators()
        {
            return new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[]
                {
                    GetMandatoryPropertiesValidations
                };
        }

        /// <summary>
        /// Compares by substring of enum names: the option is accepted when its name appears inside
        /// the acceptable value's name, so "Update" passes against "Update".
        /// </summary>
        private void VerifyImportOption()
        {
            if (AcceptableMode.ToString().IndexOf(Mode.ToString()) < 0)
            {
                throw new HuxleyApplicationException(ExceptionCodes.OperationFailure,
                    "Invalid Import Option: " + Mode.ToString());
			}

			if (AcceptableIdentifyBy.ToString().IndexOf(IdentifyBy.ToString()) < 0)
			{
				throw new HuxleyApplicationException(ExceptionCodes.OperationFailure,
					"Invalid Import Option: " + IdentifyBy.ToString());
			}
        }

        /// <summary>
        /// Strict lookup: Single throws when the property has no mapping or more than one, and the
        /// value comes from the first record's mapped column.
        /// </summary>
        private string GetRecordValue(string propertyName)
        {
            if (_records == null || _mappings == null)
            {
                return string.Empty;
            }

            var mapping = _mappings.Single(x => x.Property == propertyName);
            return _records.First().Fields[mapping.ColumnNumber];
        }

        /// <summary>
        /// Lenient lookup: returns the mapped field, or defaultVal when the found mapping's
        /// property does not match. Both overloads return an empty string, ignoring defaultVal,
        /// when no record or mappings are set.
        /// </summary>
        private string GetRecordValue(string propertyName, string defaultVal)
        {
            if (_records == null || _mappings == null)
            {
                return string.Empty;
            }

            var mapping = _mappings.SingleOrDefault(x => x.Property == propertyName);
            return mapping.Property == propertyName
                       ? _records.First().Fields[mapping.ColumnNumber] : defaultVal;
        }

        /// <summary>
        /// Uses the strict lookup, so a missing account-number mapping throws inside ImportData's
        /// try and becomes an OperationFailed result.
        /// </summary>
        private IAccount GetAccount()
        {
            var formattedAccountNumber = GetRecordValue(PROPERTY_ACCOUNTNUMBER);
		    return GetAccountByIdentifier(formattedAccountNumber);
	    }

		/// <summary>
		/// Lookup through AccountLookupHelper; both validation and import use this, so they resolve
		/// the same identifier to the same account.
		/// </summary>
		private IAccount GetAccountByIdentifier(string formattedAccountNumber)
		{
			return AccountLookupHelper.GetAccount(CompanyFile, formattedAccountNumber);
		}

        /// <summary>
        /// Adds confirmed warnings to the current record's result list.
        /// </summary>
        private void OnWarningsRaised(WarningsConfirmationEventArgs wcea)
        {
            _validationResults.AddRange(wcea.Warnings);
        }
    }
}
