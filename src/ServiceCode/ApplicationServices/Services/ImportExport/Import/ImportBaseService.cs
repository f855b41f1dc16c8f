/*
 * Abstract base for import services: subclasses supply the record format, the property list and
 * the row import, while this class checks a file's column mappings before import and provides
 * lazily loaded company preferences, company settings, an account service and a per-code currency
 * cache. VerifyPropertyMappings runs each validator from GetMappingValidators against the mapped
 * property names and throws as soon as one validator reports anything. Preferences and settings
 * come from the assigned Cache when one is set, and otherwise from services created on the company
 * file. Assigning Cache triggers OnCacheAssigned, and ResetCompanyPreferencesAndSettings clears
 * the loaded values so the next read fetches them again. GetTypeIdentifiers tells callers which
 * identify-by options and duplicate-check modes the service accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Console;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Messages;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using Codes = VALNEVIK.Huxley.API.ValidationCodes;


namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    public abstract class ImportBaseService : VALNEVIK.Huxley.Services.Core.Service, IIntImportService
    {
        public abstract ImportExportRecordFormat RecordFormat { get; }
        public abstract IEnumerable<IImportExportPropertyInfo> GetProperties();
        public abstract IEnumerable<IImportResult> ImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings, IEnumerable<IEnumerable<string>> rows);


        private IDataCache _cache;
        public IDataCache Cache
        {
            get
            {
                return _cache;
            }

            // Every assignment calls OnCacheAssigned, including an assignment of null. Preferences
            // and settings that were already loaded are not cleared here, so call
            // ResetCompanyPreferencesAndSettings if they must come from the new cache.
            set
            {
                _cache = value;
                OnCacheAssigned();
            }
        }

        public const string PROPERTY_CURRENCY_CODE = "CurrencyCode";
        public const string PROPERTY_EXCHANGE_RATE = "ExchangeRate";
        protected internal bool IsPremierFileFormat = false;

        protected internal static readonly decimal MAX_DECIMAL_13_2 = 9999999999999m;
        protected internal static readonly decimal MIN_DECIMAL_13_2 = -9999999999999m;
        protected internal static readonly decimal MAX_EXCHANGERATE = 1000000M;

        /// <summary>
        /// Keyed by the code exactly as given, using the default case-sensitive string comparison.
        /// Whatever the currency service returns for a code is stored, so that code is never looked
        /// up again.
        /// </summary>
        private readonly Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();
        protected ImportBaseService(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }

        private IIntCompanyPreferences _companyPreferences;
        protected internal IIntCompanyPreferences CompanyPreferences
        {
            get
            {
                // The loaded value is reused only when it is non-null. If the Cache or the 'as'
                // cast yields null, the next read tries to load it again.
                if (_companyPreferences != null)
                {
                    return _companyPreferences;
                }

                // Which source is used depends on whether Cache is assigned at the time of the
                // first successful load. Assigning a cache later has no effect until
                // ResetCompanyPreferencesAndSettings is called.
                if (Cache != null)
                {
                    _companyPreferences = Cache.GetCompanyPreferences();
                }
                else
                {
                    var comService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);
                    _companyPreferences = comService.GetPreferences() as IIntCompanyPreferences;
                }

                return _companyPreferences;
            }
        }

        private IIntCompanySettings _companySettings;
        protected internal IIntCompanySettings CompanySettings
        {
            get
            {
                if (_companySettings != null)
                {
                    return _companySettings;
                }

                if (Cache != null)
                {
                    _companySettings = Cache.GetCompanySettings();
                }
                else
                {
                    var comSettingsService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
                    _companySettings = comSettingsService.GetSettings() as IIntCompanySettings;
                }

                return _companySettings;
            }
        }

        private IAccountService _acctService;
        protected IAccountService AccountService
        {
            get
            {
                if (_acctService == null)
                {
                    _acctService = CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
                }

                return _acctService;
            }
        }

        private Nullable<bool> _useAlphaAccountidentifier;
        /// <summary>
        /// This reads preferences through the cf argument, not through Cache or CompanyFile. The
        /// first answer is kept for every later call, whatever cf is passed, and
        /// ResetCompanyPreferencesAndSettings does not clear it. The direct cast throws if the
        /// preferences object is not an IIntCompanyPreferences.
        /// </summary>
        protected bool UseAlphaAccountidentifier(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
        {
            if (!_useAlphaAccountidentifier.HasValue)
            {
                var prefService = cf.Application.CreateService<ICompanyPreferencesService>(cf);
                _useAlphaAccountidentifier = ((IIntCompanyPreferences)prefService.GetPreferences()).UseAlphaAccountIdentifier; 
            }
            return _useAlphaAccountidentifier.Value;
        }

        protected void ResetCompanyPreferencesAndSettings()
        {
            _companyPreferences = null;
            _companySettings = null;
        }

        /// <summary>
        /// By default no extra columns are required. Overrides list the property labels that become
        /// mandatory for the chosen identify-by option.
        /// </summary>
        protected virtual IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            return Enumerable.Empty<string>();
        }

        public virtual IEnumerable<ImportTypeIdentifier> GetTypeIdentifiers()
        {
            // An enum member is kept when it shares any bit with AcceptableIdentifyBy. The
            // equality test also lets a zero-valued member through when AcceptableIdentifyBy is
            // zero. For example, with members 1, 2 and 4 and an accepted value of 3, members 1 and
            // 2 become identifiers. Each identifier's duplicate-check modes are then filtered the
            // same way against GetAcceptableMode.
            return Enum.GetValues(typeof(IdentifyBy)).Cast<IdentifyBy>().Distinct()
                .Where(flag => this.AcceptableIdentifyBy == flag || (this.AcceptableIdentifyBy & flag) != 0)
                .Select(identifier => new { identifier, mode = GetAcceptableMode(identifier) })
                .Select(id => new ImportTypeIdentifier
                {
                    IdentifyBy = id.identifier,
                    RequiredProperties = GetRequiredProperties(id.identifier),
                    DuplicateCheckModes = Enum.GetValues(typeof(DuplicateCheckMode)).Cast<DuplicateCheckMode>().Distinct()
                    .Where(flag => id.mode == flag || (id.mode & flag) != 0).ToList()
                }
                )
                .ToList();
        }

        private IEnumerable<IValidationResult> GetMandatoryPropertiesValidations(ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            var requiredProps = GetRequiredProperties(settings.IdentifyBy);
            // Properties restricted to other file versions are skipped, and an empty restriction
            // means the property applies to every version. Headers are matched against Label only.
            // The reported name and parameter switch to PremierLabel only for Premier files where
            // that label is non-empty; otherwise the name is Label and the parameter is Attribute.
            var propsToCheck = GetProperties()
                .Where(p => !p.RestrictToFileVersions.Any() || p.RestrictToFileVersions.Any(a => a == settings.FileVersion))
                .Where(p => (p.IsMandatory || requiredProps.Contains(p.Label)) && !headers.Contains(p.Label))
                .Select(p => new ValidationResult(Codes.IntImportMissingMandatoryField, Severity.Error)
                    {
                        PropertyName = settings.FileVersion == ImportFileVersion.Premier && !String.IsNullOrEmpty(p.PremierLabel) ? p.PremierLabel : p.Label,
                        Parameters = new object[] { settings.FileVersion == ImportFileVersion.Premier && !String.IsNullOrEmpty(p.PremierLabel) ? (object)p.PremierLabel : p.Attribute }
                    });

            return propsToCheck;
        }

        private IEnumerable<IValidationResult> GetMulticurrencyValidations(ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            var hasCode = headers.Contains(PROPERTY_CURRENCY_CODE);
            var hasRate = headers.Contains(PROPERTY_EXCHANGE_RATE);

            // A currency column is an error when multi-currency is off. When it is on, the two
            // columns must come together: a file with ExchangeRate but no CurrencyCode gets a
            // single missing-field error naming CurrencyCode.
            if (!CompanyPreferences.UseMultiCurrency && (hasCode || hasRate))
            {
                return new[] { new ValidationResult(Codes.IntImportMultiCurrencyDisabled, Severity.Error) };
            }
            else if (hasCode && !hasRate)
            {
                return new[] { new ValidationResult(Codes.IntImportMissingMandatoryField, Severity.Error) { PropertyName = PROPERTY_EXCHANGE_RATE } };
            }
            else if (!hasCode && hasRate)
            {
                return new[] { new ValidationResult(Codes.IntImportMissingMandatoryField, Severity.Error) { PropertyName = PROPERTY_CURRENCY_CODE } };
            }

            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Validates that a field that has to be provided in the file header row
        /// </summary>
        protected IEnumerable<IValidationResult> VerifyMandatoryField(IReadOnlyCollection<string> headers, String propertyName, ImportExportAttributeName attributeName)
        {
            // A header matches only by exact, case-sensitive string equality. The method returns
            // at most one error.
            return headers.Contains(propertyName) ? Enumerable.Empty<IValidationResult>() : new[] { new ValidationResult(Codes.IntImportMissingMandatoryField, Severity.Error) { Severity = Severity.Error, PropertyName = propertyName, Parameters = new Object[] { attributeName } } };
        }

        protected IEnumerable<IValidationResult> GetConditionlPropertyValidations(ImportSettings settings, IReadOnlyCollection<string> headers)
        {
            // Each non-zero KeyGroup needs at least one of its labels among the headers, and the
            // method yields one error for every group that has none. For example, a group whose
            // labels are A and B, with neither mapped, gives PropertyName "A, B". This check is
            // not part of the default GetMappingValidators list.
            var keyedValidations = GetProperties().GroupBy(x => x.KeyGroup)
                .Where(g => g.Key != 0 && !g.Any(p => headers.Contains(p.Label))) // == 0: reserved for attributes that do not depend on others 
                .Select(g => new ValidationResult(Codes.IntImportConditionalFieldRequired, Severity.Error) { Severity = Severity.Error, PropertyName = string.Join(", ", g.Select(x => x.Label)), Parameters = new object[] { g.Select(x => x.Attribute).ToArray() } });

            return keyedValidations;
        }

        /// <summary>
        /// Overrides can add validators such as GetConditionlPropertyValidations. Order matters
        /// because VerifyPropertyMappings stops at the first validator that returns results, so
        /// errors from later validators are not reported alongside earlier ones.
        /// </summary>
        protected virtual IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>> GetMappingValidators()
        {
            return new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[]
            {
                GetMandatoryPropertiesValidations,
                GetMulticurrencyValidations
            };
        }

        public void VerifyPropertyMappings(ImportSettings settings, IEnumerable<PropertyMapping> mappings)
        {
            if (mappings == null)
            {
                throw new HuxleyApplicationException(ExceptionCodes.DataImport_InvalidMappingSettings, "Invalid Property Mapping");
            }

            // The mapped property names are materialised once, so every validator checks the same
            // list. A duplicate mapping adds its name twice, which does not change any Contains
            // check.
            var headers = mappings.Select(a => a.Property).ToList();
            foreach (var validator in GetMappingValidators())
            {
                // Validators return lazy sequences; ToList evaluates each one here so that it is
                // checked and thrown as a concrete list.
                var result = validator(settings, headers).ToList();
                if (result.Any())
                {
                    throw new HuxleyImportException(result);
                }
            }
        }

        public ImportExportTypes MainType { get; set; }
        public ImportExportSubTypes SubType { get; set; }


        public bool IsSameType(ImportExportTypes mainType, ImportExportSubTypes subType)
        {
            return this.MainType == mainType && this.SubType == subType;
        }

        public IdentifyBy AcceptableIdentifyBy { get; protected set; }
        public DuplicateCheckMode AcceptableMode { get; protected set; }

        public virtual DuplicateCheckMode GetAcceptableMode(IdentifyBy identifyBy)
        {
            return this.AcceptableMode;
        }

        public override string ToString()
        {
            // Produces text such as "MainValue-SubValue-ConcreteClassName", using the enum names
            // and the runtime type.
            return String.Format("{0}-{1}-{2}", this.MainType, this.SubType, this.GetType().Name);
        }

        protected virtual void OnCacheAssigned() { }

        protected internal ICurrency GetCurrencyByCode(String code)
        {
            // Null or empty codes return null without touching the cache, because a null key would
            // make the dictionary throw.
            if (String.IsNullOrEmpty(code))
            {
                return null;
            }

            if (!_currencyCache.ContainsKey(code))
            {
                _currencyCache.Add(code, CompanyFile.Application.CreateService<ICurrencyService>(CompanyFile).GetCurrencyByCode(code));
            }
            return _currencyCache[code];
        }


        protected bool Validate13PeriodFinancialYearDate(ref string value, ImportRuleArgs e)
        {
            // An empty value counts as valid. Cache must be assigned before calling, because the
            // accounting properties are read from it.
            if (!String.IsNullOrEmpty(value))
            {
                // check for import date earlier than CF start date
                var cfAccountingProps = Cache.GetAccountingProperties();
                var dateToValidate = value;
                // When the financial year has 13 periods, leading asterisks are stripped before
                // parsing. The ref value itself is left unchanged.
                if (cfAccountingProps.NumberPeriods == 13)
                {
                    dateToValidate = dateToValidate.TrimStart('*');
                }
                DateTime date;
                // Text that fails to parse passes this check, as does any date on or after the
                // start of the financial year. Only a parsed date earlier than that start sets
                // DateEarlierThanCFDate and returns false.
                if (DateTime.TryParse(dateToValidate, out date) && date < cfAccountingProps.StartOfFinancialYear)
                {
                    e.Result.Code = Codes.DateEarlierThanCFDate;
                    return false;
                }
            }
            return true;
        }
    }
}
