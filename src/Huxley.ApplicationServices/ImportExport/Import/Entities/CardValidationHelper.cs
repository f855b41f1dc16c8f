/*
 * Validates one incoming card record during import and decides which existing card, if any, it
 * should update, or whether a new card should be created. InitHelper supplies the identify-by
 * method, the duplicate mode, the column mappings and the record list. The first record's card ID,
 * names and record ID are then read through the mappings, and each is resolved against the company
 * file into a CardStatus. The ordered CardRule list from IdentifierRules is scored against that
 * combined condition, and the best rule's message and action decide the result, which is cached
 * until the next InitHelper. Per-field import rules registered with the validation manager
 * truncate, normalise or translate values such as names, address lines, currency codes and custom
 * list entries, and write them back into the record.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.Common.Extensions;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Helper class for card validation and import process
    /// </summary>
    internal abstract class CardValidationHelper : IDisposable
    {
        // Property names
        protected const string PROPERTY_LAST_NAME = "Name";
        /// <summary>
        /// The last name maps to "Name" and the first name to "Name2"; an empty first name makes
        /// ValidationNameLength treat the card as a company.
        /// </summary>
        protected const string PROPERTY_FIRST_NAME = "Name2";
        protected const string PROPERTY_CARD_IDENTIFIER = "CardId";
        protected const string PROPERTY_IS_VISIBLE = "IsVisible";
        protected const string PROPERTY_CURRENCY_ID = "AssignedCurrencyId";
        protected const string PROPERTY_CARD_IMAGE = "CardImage";
        protected const string PROPERTY_NOTES = "Notes";
        protected const string PROPERTY_RECORD_ID = "RecordId";
        protected const string PROPERTY_TAGS = "Tags";
        protected const string PROPERTYFORMAT_ADDRESS_LINE = "Address{0}Line{1}";
        protected const string PROPERTYFORMAT_ADDRESS_CITY = "Address{0}City";
        protected const string PROPERTYFORMAT_ADDRESS_STATE = "Address{0}State";
        protected const string PROPERTYFORMAT_ADDRESS_POSTCODE = "Address{0}Postcode";
        protected const string PROPERTYFORMAT_ADDRESS_COUNTRY = "Address{0}Country";
        protected const string PROPERTYFORMAT_ADDRESS_PHONE = "Address{0}Phone0{1}";
        protected const string PROPERTYFORMAT_ADDRESS_FAX = "Address{0}Fax";
        protected const string PROPERTYFORMAT_ADDRESS_EMAIL = "Address{0}Email";
        protected const string PROPERTYFORMAT_ADDRESS_WEB = "Address{0}WebAddress";
        protected const string PROPERTYFORMAT_ADDRESS_SALUTATION = "Address{0}Salutation";
        protected const string PROPERTYFORMAT_ADDRESS_CONTACT = "Address{0}ContactName";
        protected const string PROPERTY_CUSTOM_LIST1 = "CustomList1";
        protected const string PROPERTY_CUSTOM_LIST2 = "CustomList2";
        protected const string PROPERTY_CUSTOM_LIST3 = "CustomList3";
        protected const string PROPERTY_CUSTOM_FIELD1 = "CustomField1";
        protected const string PROPERTY_CUSTOM_FIELD2 = "CustomField2";
        protected const string PROPERTY_CUSTOM_FIELD3 = "CustomField3";
        protected const string PROPERTY_BILLING_RATE = "BillingRate";
        protected const string PROPERTY_PAYMENT_TYPE = "PaymentType";
        protected const string PROPERTY_DAYS_DISCOUNT = "NumberOfDaysForDiscount";
        protected const string PROPERTY_DAYS_BAL_DUE = "NumberOfDaysForBalanceDue";
        protected const string PROPERTY_DISCOUNT_EARLYPAY = "DiscountForEarlyPayment";
        protected const string PROPERTY_TAX_CODE = "TaxCodeId";
        protected const string PROPERTY_CREDIT_LIMIT = "CreditLimit";
        protected const string PROPERTY_TAX_NUMBER = "TaxIDNumber";
        protected const string PROPERTY_VOLUME_DISCOUNT = "VolumeDiscountRate";
        protected const string PROPERTY_LAYOUT_TYPE = "LayoutType";
        protected const string PROPERTY_PAYMENT_METHOD = "PaymentMethodId";
        protected const string PROPERTY_PAYMENT_NOTES = "PaymentNotes";
        protected const string PROPERTY_ABN_NUMBER = "ABNNumber";
        protected const string PROPERTY_ABN_BRANCH = "ABNBranch";
        protected const string PROPERTY_ACCT_ID = "AccountId";
        protected const string PROPERTY_COMMENT = "Comment";
        protected const string PROPERTY_SHIP_METHOD = "ShippingMethodId";
        protected const string PROPERTY_PRINT_FORM = "PrintedForm";
        protected const string PROPERTY_FREIGHT_TAX = "FreightTaxCodeId";
        protected const string PROPERTY_USE_TAXCODE = "UseTaxCode";
        protected const string PROPERTY_MEMO = "Memo";
        protected const string PROPERTY_DELIVERY_TYPE = "DeliveryType";
        protected const string PROPERTY_CARD_NAME = "CardName";
        protected const string PROPERTY_CARD_NUMBER = "CardNumber";
        protected const string PROPERTY_BANK_NUMBER = "BankNumber";
        protected const string PROPERTY_ACCT_NUMBER = "AccountNumber";
        protected const string PROPERTY_ACCT_NAME = "AccountName";
        /// <summary>
        /// A card ID equal to this placeholder is read by GetCardIdStatus as blank, and
        /// DefaultCardId writes it into the record.
        /// </summary>
        protected const string DEFAULT_CARDID = "*None";

        // Protected fields
        protected ISAPICompanyFile _companyFile;
        /// <summary>
        /// Receives the import rules registered here and by the derived type; ValidateRecordRule
        /// also looks rules up in it by their combined name.
        /// </summary>
        protected ImportValidationManager<ICard> _validationManager;
        /// <summary>
        /// Only the first record is ever read or written by GetRecordValue and SetRecordValue.
        /// </summary>
        protected IEnumerable<IRecord> _records;
        /// <summary>
        /// Results list shared with the caller; ValidateIdentifierCombinations appends to it and
        /// throws if it holds any error that has a code.
        /// </summary>
        protected List<IValidationResult> _validationResults;
        /// <summary>
        /// Cached identifier outcome for the current record; null means not yet computed, and
        /// InitHelper resets it.
        /// </summary>
        protected CardIdentifierValidationResult _lastResult;
        /// <summary>
        /// Keyed by currency code; misses are stored as null too, so each code is queried at most
        /// once per helper instance, and InitHelper does not clear it.
        /// </summary>
        private Dictionary<string, ICurrency> _currencyCache = new Dictionary<string, ICurrency>();
        /// <summary>
        /// Static, so every helper instance and derived type shares it; CardRule uses it to guard
        /// the lazy build of its shared score table.
        /// </summary>
        protected static object _lock = new object();
        /// <summary>
        /// Captures the address number (1-5) and the line number (1-4) from a property name such as
        /// "Address3Line2", for ValidationAddressLine.
        /// </summary>
        private static readonly Regex REGEX_ADDRESSLINE = new Regex("Address(?<address>[1-5])Line(?<line>[1-4])");

        /// <summary>
        /// Constructor for a card validation helper
        /// </summary>
        /// <param name="companyFile">SAPI object of the company file</param>
        /// <param name="validationManager">Validation manager of the process</param>
        public CardValidationHelper(ISAPICompanyFile companyFile, ImportValidationManager<ICard> validationManager)
        {
            _companyFile = companyFile;
            _validationManager = validationManager;
        }

        /// <summary>
        /// Initialize validation rules for a card
        /// </summary>
        public void InitializeCardRules()
        {
            InitializeBaseCardRules();
            InitializeCardTypeSpecificRules();
        }

        /// <summary>
        /// Generic initialize function for a card validation helper
        /// </summary>
        /// <param name="identifyBy">The method chosen for importing</param>
        /// <param name="mode">The value of this property indicates the action to perform when duplicate cards are found</param>
        /// <param name="mappings">Collection of column mappings between the incoming data and the card fields</param>
        /// <param name="records">Card records for validation, only the first item will be validated</param>
        /// <param name="results">Validation results of the process</param>
        public void InitHelper(IdentifyBy identifyBy, DuplicateCheckMode mode, IEnumerable<PropertyMapping> mappings, IEnumerable<IRecord> records, List<IValidationResult> results)
        {
            // Must be called for each record before any validation; it replaces all the state that
            // LastResult, GetItem and the record accessors read.
            IdentifyBy = identifyBy;
            Mode = mode;
            Mappings = mappings;
            _records = records;
            _validationResults = results;
            // Clear the last result so that it will recalculate next time
            _lastResult = null;
        }

        /// <summary>
        /// Gets the mode acceptable to this card by the input identify by
        /// </summary>
        /// <param name="identifyBy">The identify by method</param>
        /// <returns>Duplicate check mode.</returns>
        public static DuplicateCheckMode GetAcceptableMode(IdentifyBy identifyBy)
        {
            // Returns a flags combination: identifying by name allows adding a duplicate, updating
            // or skipping, while the ID-based methods allow only updating or skipping, and any
            // other method allows no action.
            switch (identifyBy)
            {
                case IdentifyBy.Name:
                    return (DuplicateCheckMode.AddToDuplicate | DuplicateCheckMode.UpdateDuplicate | DuplicateCheckMode.SkipRecord);

                case IdentifyBy.CardIdThenNameThenRecordId:
                case IdentifyBy.CardId:
                case IdentifyBy.RecordId:
                    return (DuplicateCheckMode.UpdateDuplicate | DuplicateCheckMode.SkipRecord);

                default:
                    return DuplicateCheckMode.NoAction;
            }
        }

        /// <summary>
        /// Gets the required properties for the input identify by method
        /// </summary>
        /// <param name="identifyBy">The identify by method</param>
        /// <returns>A collection of property names</returns>
        public static IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            // Only the three single-identifier methods have a required column;
            // CardIdThenNameThenRecordId and any other value require none.
            switch (identifyBy)
            {
                case IdentifyBy.CardId:
                    return new[] { PROPERTY_CARD_IDENTIFIER };

                case IdentifyBy.Name:
                    return new[] { PROPERTY_LAST_NAME };

                case IdentifyBy.RecordId:
                    return new[] { PROPERTY_RECORD_ID };

                default:
                    return Enumerable.Empty<string>();
            }
        }

        #region Properties

        /// <summary>
        /// Card type of the helper
        /// </summary>
        public CardType CardType { get; protected set; }

        /// <summary>
        /// The method chosen for importing
        /// </summary>
        public IdentifyBy IdentifyBy { get; protected set; }

        /// <summary>
        /// Duplicate check mode of the importing process
        /// </summary>
        public DuplicateCheckMode Mode { get; protected set; }

        /// <summary>
        /// Column mappings in the incoming data
        /// </summary>
        public IEnumerable<PropertyMapping> Mappings { get; protected set; }

        /// <summary>
        /// The result of the last card identifier validation
        /// </summary>
        public CardIdentifierValidationResult LastResult
        {
            get
            {
                // Reading this property can trigger the full identifier validation, including card
                // service lookups, rule actions that edit the record, and exceptions on errors.
                ValidateIdentifierCombinations();
                return _lastResult;
            }
        }
        #endregion

        #region Public member functions

        /// <summary>
        /// Gets the existing card from the card validation result
        /// </summary>
        /// <returns>Card object to be updated. Null if no matching card found.</returns>
        /// <exception cref="HuxleyValidationException">
        /// Thrown when last result contains a validation error.
        /// </exception>
        public ICard GetItem()
        {
            // If an earlier call already threw, _lastResult still holds that error result and is
            // not recomputed, so the check below throws it again, this time without the rule
            // number parameter.
            ValidateIdentifierCombinations();
            // Error messages
            if (!_lastResult.Success)
            {
                if (_lastResult.Message.Severity == Severity.Error)
                {
                    throw new HuxleyValidationException(new ValidationResult(_lastResult.Message.Code, Severity.Error) { Severity = Severity.Error });
                }
            }

            // Name and Card Id conflicts, retrieve again to new data
            if (_lastResult.Message.GetCardBy == GetCard.ByName && _lastResult.CardId > 0)
            {
                // The ByName branch of ValidateIdentifierCombination builds its result from a card
                // id rather than a card object, so the card is loaded here by that id, and the
                // message and rule number are carried over.
                _lastResult = new CardIdentifierValidationResult(_lastResult.Message, GetCardService().GetItemById(_lastResult.CardId)) { Rule = _lastResult.Rule };
            }

            // Results from the default branch of ValidateIdentifierCombination, such as NewCard or
            // Null, were built with no card.
            return _lastResult.ExistingCard;
        }

        /// <summary>
        /// Gets the new card needs to be created from the card validation result
        /// </summary>
        /// <returns>Card object or null if no instruction to create new card.</returns>
        public ICard GetNewItem()
        {
            // Goes through LastResult, so identifier validation runs first if needed; a new card
            // is built only when the chosen rule asks for one, and it uses a fresh service rather
            // than the cached one.
            if (LastResult.Message.GetCardBy == GetCard.NewCard)
            {
                var service = _companyFile.Application.CreateService<IIntCardService>(_companyFile);
                return InternalCreateNewCard(service);
            }

            return null;
        }

        /// <summary>
        /// Validate the combination of imported values with the card data in the company file
        /// </summary>
        /// <returns>The validatin result</returns>
        public CardIdentifierValidationResult ValidateIdentifierCombination()
        {
            #region Retrieve the values in the arriving record
            // Unmapped columns come back as null here, while a missing record list or mapping set
            // gives an empty string; the status builders read both as blank.
            var recordId = GetRecordValue(PROPERTY_RECORD_ID, null);
            var firstName = GetRecordValue(PROPERTY_FIRST_NAME, null);
            var lastName = GetRecordValue(PROPERTY_LAST_NAME, null);
            var cardId = GetRecordValue(PROPERTY_CARD_IDENTIFIER, null);

            // Limit card ID length to 15 chars
            if (cardId != null && cardId.Length > 15)
            {
                // Over 15 characters with CardId or RecordId identification and a mode of exactly
                // SkipRecord, the record is rejected with an error. Mode is compared for equality,
                // so a combined flags value takes neither branch.
                if (IdentifyBy == IdentifyBy.CardId || IdentifyBy == IdentifyBy.RecordId)
                {
                    if (Mode == DuplicateCheckMode.SkipRecord)
                    {
                        return new CardIdentifierValidationResult((new CardValidationMessage() { Code = ValidationCodes.CardIdLengthTooLong, GetCardBy = GetCard.Null, Severity = Severity.Error }), null);
                    }
                }

                // With Name or RecordId identification and a mode of exactly UpdateDuplicate, the
                // ID is cut and written back, so a 17-character ID keeps characters 1 to 15.
                // RecordId with SkipRecord has already returned above.
                if (IdentifyBy == IdentifyBy.Name || IdentifyBy == IdentifyBy.RecordId)
                {
                    if (Mode == DuplicateCheckMode.UpdateDuplicate)
                    {
                        cardId = cardId.Remove(15);
                        SetRecordValue(PROPERTY_CARD_IDENTIFIER, cardId);
                    }
                }
            }

            #endregion Retrieve the values in the arriving record

            // Resolves every identifier against the company file, so a card service lookup runs
            // for each non-blank identifier.
            var condition = GetCardValidationCondition(IdentifyBy, Mode, recordId, firstName, lastName, cardId);
            // Scoring can rewrite condition.NameStatus, tagging each name entry with a rule that
            // matched it, and the ByName branch below relies on those tags.
            var rule = GetMatchingCardRule(condition);
            if (rule == null)
            {
                // No rule fits the condition, so the result names no card and carries an OK
                // message with no code.
                return new CardIdentifierValidationResult(OK(GetCard.Null), null); // No card is required
            }

            if (rule.Action != null)
            {
                // The action runs on this helper after the statuses were computed, so any record
                // change it makes through public members such as DefaultCardId, IgnoreCardId or
                // ClearNonEmptyFields does not affect the chosen rule.
                rule.Action(this);
            }

            var message = rule.Message;
            switch (message.GetCardBy)
            {
                case GetCard.ByCardId:
                    return new CardIdentifierValidationResult(rule.Message, condition.CardIdStatus.Card) { Rule = rule.RuleNumber };
                case GetCard.ByName:
                    // Every rule is scored and each success retags the entries it matched, so the
                    // tag is the last matching rule in IdentifierRules order. Only the id of that
                    // entry's card is kept, with 0 when the entry has no card.
                    var existing = condition.NameStatus.FirstOrDefault(x => x.Value == rule).Key.Card;
                    return new CardIdentifierValidationResult(rule.Message, existing == null ? 0 : existing.Id) { Rule = rule.RuleNumber };
                case GetCard.ByRecordId:
                    return new CardIdentifierValidationResult(rule.Message, condition.RecordIdStatus.Card) { Rule = rule.RuleNumber };

                default:
                    // NewCard, Null and any other instruction carry no existing card.
                    return new CardIdentifierValidationResult(rule.Message, null) { Rule = rule.RuleNumber };
            }
        }

        /// <summary>
        /// Releases the cached card service
        /// </summary>
        public void Dispose()
        {
            // Only drops the reference to the lazily created card service; the currency cache and
            // record state remain.
            _cardService = null;
        }
        #endregion Public member functions

        #region Protected member functions

        /// <summary>
        /// Initialize the card rules specific to the card type
        /// </summary>
        protected abstract void InitializeCardTypeSpecificRules();

        /// <summary>
        /// Internal implementation of card update/add rules
        /// </summary>
        /// <param name="serv">Card service</param>
        /// <returns>New card</returns>
        protected abstract ICard InternalCreateNewCard(IIntCardService serv);

        /// <summary>
        /// The card creation rules in order
        /// </summary>
        /// <remarks>The matching takes place in the following order of precedence: Card Id then Name then Record Id</remarks>
        protected abstract IList<CardRule> IdentifierRules { get; }

        /// <summary>
        /// Initialize the validation rules applicable for all cards
        /// </summary>
        protected void InitializeBaseCardRules()
        {
            // Card ID length
            _validationManager.AddImportRule(ValidationCardIdLength, Severity.Warning, PROPERTY_CARD_IDENTIFIER, ImportAction.Insert, ValidationCodes.None, true);

            // Last name
            _validationManager.AddImportRule(ValidationNameLength, Severity.Warning, PROPERTY_LAST_NAME, ImportAction.Insert, true);

            // First name
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_FIRST_NAME, ValidationCodes.FirstNameTooLong);

            // Card image
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CARD_IMAGE, ValidationCodes.CardImageTooLong);

            // Notes
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_NOTES, ValidationCodes.NotesTooLong);

            // Tags
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_TAGS, ValidationCodes.TagsTooLong);
            // Tags get a second rule on the same property, so each tag value is checked for both
            // length and format.
            _validationManager.AddImportRule(CommonImportRules.RegularExpressionMatch, Severity.Warning, PROPERTY_TAGS, ValidationCodes.TagsFormatInvalid);

            // Visibility
            _validationManager.AddImportRule(VerifyStatus, Severity.Warning, PROPERTY_IS_VISIBLE);

            // Currency ID
            _validationManager.AddImportRule(VerifyCurrencyId, Severity.Warning, PROPERTY_CURRENCY_ID);

            // Registers rules for five addresses: 20 address-line rules, plus city, state,
            // postcode, country, three phones, fax, email, web address, salutation and contact for
            // each address.
            for (int address = 1; address <= 5; address++)
            {
                // Address lines
                for (int line = 1; line <= 4; line++)
                {
                    // All address lines share one handler, which derives the address and the line
                    // from the property name.
                    _validationManager.AddImportRule(ValidationAddressLine, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_LINE, address, line));
                }

                // City
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_CITY, address), ValidationCodes.CityTooLong);

                // State
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_STATE, address), ValidationCodes.StateTooLong);

                // Postcode
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_POSTCODE, address), ValidationCodes.PostCodeTooLong);

                // Country
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_COUNTRY, address), ValidationCodes.CountryTooLong);

                // Phones 1 to 3 give names such as "Address1Phone01"; the fax number below uses
                // the same phone length code.
                for (int phone = 1; phone <= 3; phone++)
                {
                    // Phone numbers
                    _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_PHONE, address, phone), ValidationCodes.PhoneTooLong);
                }

                // Fax number
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_FAX, address), ValidationCodes.PhoneTooLong);

                // Email
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_EMAIL, address), ValidationCodes.EmailTooLong);

                // Web address
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_WEB, address), ValidationCodes.WebSiteTooLong);

                // Salutation
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_SALUTATION, address), ValidationCodes.SalutationTooLong);

                // Contact
                _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, string.Format(PROPERTYFORMAT_ADDRESS_CONTACT, address), ValidationCodes.ContactNameTooLong);
            }

            #region Custom lists
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOM_LIST1, ValidationCodes.CustomListTooLong);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOM_LIST2, ValidationCodes.CustomListTooLong);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOM_LIST3, ValidationCodes.CustomListTooLong);
            // After the length checks, IsValidCustomListValue translates each custom list's text
            // into the id of the matching list value.
            _validationManager.AddImportRule(IsValidCustomListValue, Severity.Warning, PROPERTY_CUSTOM_LIST1, ValidationCodes.CustomListDoesNotExist);
            _validationManager.AddImportRule(IsValidCustomListValue, Severity.Warning, PROPERTY_CUSTOM_LIST2, ValidationCodes.CustomListDoesNotExist);
            _validationManager.AddImportRule(IsValidCustomListValue, Severity.Warning, PROPERTY_CUSTOM_LIST3, ValidationCodes.CustomListDoesNotExist);
            #endregion

            #region Index fields
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOM_FIELD1, ValidationCodes.IndexFieldTooLong);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOM_FIELD2, ValidationCodes.IndexFieldTooLong);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Warning, PROPERTY_CUSTOM_FIELD3, ValidationCodes.IndexFieldTooLong);
            #endregion Index fields
        }

        /// <summary>
        /// Fetch the original value from records
        /// </summary>
        /// <param name="propertyName">Property to fetch from record</param>
        /// <param name="defaultVal">Default value if not found</param>
        /// <returns>Value in the record</returns>
        protected string GetRecordValue(string propertyName, string defaultVal)
        {
            // Without records or mappings, the result is an empty string rather than defaultVal,
            // so a caller passing null cannot tell this case from an empty column.
            if (_records == null || Mappings == null)
            {
                return string.Empty;
            }

            // SingleOrDefault throws InvalidOperationException if two mappings name the same
            // property.
            PropertyMapping mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                // Always reads the first record, indexing its fields by the mapped column number.
                return _records.First().Fields[mapping.ColumnNumber];
            }

            return defaultVal;
        }

        /// <summary>
        /// Update the record with the required value
        /// </summary>
        /// <param name="propertyName">Name of the property to update in the record</param>
        /// <param name="value">New value</param>
        protected void SetRecordValue(string propertyName, string value)
        {
            // Silently does nothing when records or mappings are missing.
            if (_records == null || Mappings == null)
            {
                return;
            }

            PropertyMapping mapping = Mappings.SingleOrDefault(x => x.Property == propertyName);
            if (mapping.Property == propertyName)
            {
                // Writes in place into the first record's field array, so later GetRecordValue
                // calls see the new value.
                _records.First().Fields[mapping.ColumnNumber] = value;
            }
        }

        /// <summary>
        /// Card identifier will be set to the default value in the record
        /// </summary>
        public void DefaultCardId()
        {
            // After this, any later evaluation of the card ID in GetCardIdStatus reads it as
            // blank.
            SetRecordValue(PROPERTY_CARD_IDENTIFIER, DEFAULT_CARDID);
        }

        /// <summary>
        /// Card identifier will be removed from the record
        /// </summary>
        public void IgnoreCardId()
        {
            // Empties the mapped card ID column; an empty ID also reads as blank.
            SetRecordValue(PROPERTY_CARD_IDENTIFIER, "");
        }

        /// <summary>
        /// Empties every listed field that currently holds a value and reports whether at least one
        /// was cleared. With fields a and b, where only b has text, only b is written and true is
        /// returned. A null or empty list returns false, and fields that read as null or empty are
        /// left alone.
        /// </summary>
        public bool ClearNonEmptyFields(params string[] fields)
        {
            if (fields == null || fields.Length == 0) return false;

            int count = 0;

            foreach (var field in fields)
            {
                if (!string.IsNullOrEmpty(GetRecordValue(field, null)))
                {
                    SetRecordValue(field, "");
                    count++;
                }
            }
            return count > 0;
        }

        /// <summary>
        /// Verify if a particular property is mapped in the incoming data
        /// </summary>
        /// <param name="propertyName">Property to check</param>
        /// <returns>Whether property is mapped or not</returns>
        protected bool IsPropertyMapped(string propertyName)
        {
            // True only when some mapping names the property; null mappings count as unmapped.
            return Mappings != null && Mappings.Any(x => x.Property == propertyName);
        }

        /// <summary>
        /// Compliance region of the open company file, exposed to derived types.
        /// </summary>
        protected ComplianceRegion Region { get { return _companyFile.ProductProfile.ComplianceRegion; } }

        /// <summary>
        /// Validates the card identifiers of the current record once and caches the result
        /// </summary>
        protected void ValidateIdentifierCombinations()
        {
            // Runs at most once per record: InitHelper resets _lastResult to null, and the result
            // is stored below even when it is an error.
            if (_lastResult == null)
            {
                // The card ID and last-name length rules run first because they can truncate
                // values and write them back, so the matching below reads the adjusted values.
                // Rule names join property and handler, as in "CardId_ValidationCardIdLength".
                _validationResults.AddRange(ValidateRecordRule(PROPERTY_CARD_IDENTIFIER, "ValidationCardIdLength"));
                _validationResults.AddRange(ValidateRecordRule(PROPERTY_LAST_NAME, "ValidationNameLength"));

                // Scans the whole shared list, so an error with a code added earlier by the caller
                // also stops validation here.
                var errors = _validationResults.Where(x => x.Code != ValidationCodes.None && x.Severity == Severity.Error);
                if (errors.Any())
                {
                    throw new HuxleyValidationException(errors);
                }

                // Assigned before the error check, so a failure stays cached and GetItem can
                // rethrow it without recomputing.
                _lastResult = ValidateIdentifierCombination();
                if (!_lastResult.Success)
                {
                    if (_lastResult.Message.Severity == Severity.Error)
                    {
                        throw new HuxleyValidationException(new ValidationResult(_lastResult.Message.Code, Severity.Error) { Severity = Severity.Error, Parameters = new object[] { _lastResult.Rule } });
                    }
                }

                // Warnings and other results with a code are recorded, with the rule number as a
                // parameter; an OK message with code None adds nothing.
                if (_lastResult.Message.Code != ValidationCodes.None)
                {
                    _validationResults.Add(new ValidationResult(_lastResult.Message.Code, Severity.Error) { Severity = _lastResult.Message.Severity, Parameters = new object[] { _lastResult.Rule } });
                }
            }
        }
        #endregion Protected member functions

        #region Private member functions

        private CardValidationCondition GetCardValidationCondition(IdentifyBy identifyBy, DuplicateCheckMode mode, string recordId, string firstName, string lastName, string cardId)
        {
            // All three statuses are built eagerly, so each non-blank identifier is looked up even
            // if the IdentifyBy method does not use it.
            return new CardValidationCondition()
            {
                DuplicateCheckMode = mode,
                IdentifyBy = identifyBy,
                NameStatus = GetNameStatus(firstName, lastName),
                CardIdStatus = GetCardIdStatus(cardId),
                RecordIdStatus = GetRecordIdStatus(recordId)
            };
        }

        private IIntCardService _cardService = null;
        private IIntCardService GetCardService()
        {
            // Created on first use and reused for card ID and record ID lookups; GetNameStatus and
            // GetNewItem create their own services.
            if (_cardService == null)
            {
                _cardService = _companyFile.Application.CreateService<IIntCardService>(_companyFile);
            }
            return _cardService;
        }

        private CardRule GetMatchingCardRule(CardValidationCondition condition)
        {
            // The first rule after sorting wins; the result is null when no rule scores below
            // FAILED_SCORE.
            return GetMatchingCardRules(condition).FirstOrDefault();
        }

        private IEnumerable<CardRule> GetMatchingCardRules(CardValidationCondition condition)
        {
            // index records each rule's position in IdentifierRules, for breaking ties.
            int index = 0;
            // OrderBy consumes the whole sequence, so GetMatchingScore runs for every rule, in
            // list order, and each success can rewrite condition.NameStatus. Failing rules are
            // dropped. The rest sort by message severity in the Severity enum's order, then by
            // lowest score, then by position: of two matching rules with equal severity scoring 2
            // and 1, the one scoring 1 wins.
            return IdentifierRules
                    .Select(x => new { Index = index++, Score = x.GetMatchingScore(condition), Rule = x })
                    .Where(x => x.Score < CardRule.FAILED_SCORE)
                    .OrderBy(x => x.Rule.Message.Severity).ThenBy(x => x.Score).ThenBy(x => x.Index).Select(x => x.Rule);
        }

        private IEnumerable<KeyValuePair<CardStatus, CardRule>> GetNameStatus(string firstName, string lastName)
        {
            // A blank last name yields one Blank entry, so rules always see at least one name
            // status.
            if (string.IsNullOrEmpty(lastName))
            {
                return new[] { new KeyValuePair<CardStatus, CardRule>(new CardStatus(IdStatus.Blank, null), null) };
            }

            var result = new List<KeyValuePair<CardStatus, CardRule>>();

            // Uses a new service instance rather than GetCardService.
            var service = _companyFile.Application.CreateService<IIntCardService>(_companyFile);

            var cards = service.GetCardsByName(firstName, lastName);
            foreach (var card in cards)
            {
                // Every same-type card with the name is kept, but only the first card of a
                // different type; with two same-type and two other-type cards of one name, the
                // list holds three entries.
                var idStatus = (card.Type == CardType ? IdStatus.ExistingSameType : IdStatus.ExistingDifferentType);
                if (idStatus == IdStatus.ExistingDifferentType && result.Any(x => x.Key.Status == IdStatus.ExistingDifferentType))
                {
                    // Only add one existing card with the name of different type
                    continue;
                }

                // Add to the list
                result.Add(new KeyValuePair<CardStatus, CardRule>(new CardStatus(idStatus, card), null));
            }

            // No matching card gives one ExistingNone entry. Every entry starts with no rule
            // attached, and GetMatchingScore fills that in.
            if (result.Count > 0)
            {
                return result;
            }
            else
            {
                return new[] { new KeyValuePair<CardStatus, CardRule>(new CardStatus(IdStatus.ExistingNone, null), null) };
            }
        }

        private CardStatus GetCardIdStatus(string cardId)
        {
            // The "*None" placeholder counts as blank, like an empty ID.
            if (string.IsNullOrEmpty(cardId) || cardId == DEFAULT_CARDID)
            {
                return new CardStatus(IdStatus.Blank, null);
            }

            ICard card = GetCardService().GetCardByIdentifier(cardId);

            if (card == null)
            {
                return new CardStatus(IdStatus.ExistingNone, null);
            }

            // A found card is classed by whether its type equals this helper's CardType.
            return new CardStatus((card.Type == CardType ? IdStatus.ExistingSameType : IdStatus.ExistingDifferentType), card);
        }

        private CardStatus GetRecordIdStatus(string recordId)
        {
            int id = -1;
            // A value that is not an integer, such as "abc", is treated as blank rather than as a
            // missing card; "42" looks up card 42.
            if (string.IsNullOrEmpty(recordId) || !int.TryParse(recordId, out id))
            {
                return new CardStatus(IdStatus.Blank, null);
            }

            var service = GetCardService();
            ICard card = service.GetItemById(id);
            if (card == null)
            {
                return new CardStatus(IdStatus.ExistingNone, null);
            }

            return new CardStatus((card.Type == CardType ? IdStatus.ExistingSameType : IdStatus.ExistingDifferentType), card);
        }

        private bool ValidationCard(ref string value, ImportRuleArgs e)
        {
            // Only the property matching the identify-by method is checked, and other properties
            // pass at once. CardIdThenNameThenRecordId has no case here, so under it every
            // property this handler is attached to gets the identifier result.
            switch (IdentifyBy)
            {
                case IdentifyBy.Name:
                    if (e.Rule.PropertyName != PROPERTY_LAST_NAME)
                    {
                        return true;
                    }
                    break;

                case IdentifyBy.CardId:
                    if (e.Rule.PropertyName != PROPERTY_CARD_IDENTIFIER)
                    {
                        return true;
                    }
                    break;

                case IdentifyBy.RecordId:
                    if (e.Rule.PropertyName != PROPERTY_RECORD_ID)
                    {
                        return true;
                    }
                    break;
            }

            ValidateIdentifierCombinations();
            // Any identifier result with a code, even a warning, is copied to this field's result
            // with the rule number, and the field returns false.
            if (_lastResult.Message.Code != ValidationCodes.None)
            {
                e.Result.Code = _lastResult.Message.Code;
                e.Result.Severity = _lastResult.Message.Severity;
                e.Result.Parameters = new object[] { _lastResult.Rule };
                return false;
            }

            return true;
        }

        private IEnumerable<IValidationResult> ValidateRecordRule(string propertyName, string handlerName)
        {
            // Returns an empty sequence when no rule with the combined name is registered.
            IEnumerable<IValidationResult> results = new List<IValidationResult>();
            string ruleName = propertyName + "_" + handlerName;
            ImportRule rule = _validationManager.ImportRules.FirstOrDefault(x => x.Name == ruleName);
            if (rule != null)
            {
                string value = GetRecordValue(propertyName, null);
                // Runs the rule directly on the first record's value; the handler may change value
                // through the ref parameter.
                results = rule.ValidateRule(ref value, null, _companyFile, false, 0);
                if (results.Any(x => x.Severity == Severity.Error))
                {
                    // Any error stops processing before the value is written back.
                    throw new HuxleyValidationException(results.Where(x => x.Code != ValidationCodes.None));
                }

                // Writes the possibly truncated value back into the record, for example a card ID
                // cut to 15 characters.
                SetRecordValue(propertyName, value);
            }

            return results.Where(x => x.Code != ValidationCodes.None);
        }

        private bool ValidationCardIdLength(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The limit comes from the rule's "Length" parameter, defaulting to 15.
                int maxLength = ImportExportExtensions.GetFirstValueByName(e.Rule.Parameters, "Length", 15);
                if (value.Length > maxLength)
                {
                    // Name identification truncates silently with severity OK and passes, so a
                    // 20-character ID keeps its first 15. CardId identification fails with an
                    // error. Other methods pass the long ID unchanged to
                    // ValidateIdentifierCombination.
                    switch (IdentifyBy)
                    {
                        case IdentifyBy.Name:
                            e.Result.Severity = Severity.OK;
                            value = value.Substring(0, maxLength);
                            return true;

                        case IdentifyBy.CardId:
                            e.Result.Severity = Severity.Error;
                            e.Result.Code = ValidationCodes.CardIdLengthTooLong;
                            return false;
                    }
                }
            }

            return true;
        }

        private bool ValidationNameLength(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            // An empty or unmapped first name marks the card as a company. The limits default to
            // 50 characters for companies and 30 for individuals, read from the
            // "CompanyNameLength" and "IndividualNameLength" parameters.
            bool isCompany = string.IsNullOrEmpty(GetRecordValue(PROPERTY_FIRST_NAME, ""));
            int maxLength = isCompany
                ? ImportExportExtensions.GetFirstValueByName(e.Rule.Parameters, "CompanyNameLength", 50)
                : ImportExportExtensions.GetFirstValueByName(e.Rule.Parameters, "IndividualNameLength", 30);

            if (value.Length > maxLength)
            {
                // A long individual last name is always cut and reported as a warning, so 35
                // characters become the first 30.
                if (!isCompany)
                {
                    value = value.Remove(maxLength);
                    e.Result.Severity = Severity.Warning;
                    e.Result.Code = ValidationCodes.LastNameTooLong;
                    return false;
                }

                // A long company name under Name identification is reported as an error and is not
                // truncated. Under CardId or RecordId it is cut with a warning, and under any
                // other method it passes unchanged.
                if (IdentifyBy == IdentifyBy.Name)
                {
                    e.Result.Severity = Severity.Error;
                    e.Result.Code = ValidationCodes.CardIdLengthTooLong;
                    return false;
                }

                if (IdentifyBy == IdentifyBy.CardId || IdentifyBy == IdentifyBy.RecordId)
                {
                    value = value.Remove(maxLength);
                    e.Result.Severity = Severity.Warning;
                    e.Result.Code = ValidationCodes.CompanyNameTooLong;
                    return false;
                }
            }

            return true;
        }

        private bool VerifyStatus(ref string value, ImportRuleArgs e)
        {
            // A new card (no existing entity) defaults to "N", and an existing card to an empty
            // string.
            string defaultValue = e.ExistingEntity == null ? "N" : "";
            if (string.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }
            else if (value.Length > 1)
            {
                // Any single character is accepted as given; longer values are replaced by the
                // default and flagged.
                value = defaultValue;
                e.Result.Code = ValidationCodes.InvalidCardStatus;
                return false;
            }

            return true;
        }

        private bool VerifyCurrencyId(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Preferences are fetched for every non-empty value; with multi-currency off, the
                // value is dropped and flagged.
                var preferences = (IIntCompanyPreferences)_companyFile.Application.CreateService<ICompanyPreferencesService>(_companyFile).GetPreferences();
                if (!preferences.UseMultiCurrency)
                {
                    value = string.Empty;
                    e.Result.Code = ValidationCodes.MultiCurrencyNotEnabled;
                    return false;
                }

                // A known code is replaced by the currency's numeric id as text; an unknown code
                // is cleared without any validation code.
                ICurrency currency = GetCurrencyByCode(value);
                if (currency != null)
                {
                    value = currency.Id.ToString();
                }
                else
                {
                    value = "";
                }
            }

            return true;
        }

        private bool ValidationAddressLine(ref string value, ImportRuleArgs e)
        {
            // Works from the rule's property name, not from value, so one handler serves all 20
            // address-line rules; a name that does not match the pattern passes.
            Match match = REGEX_ADDRESSLINE.Match(e.Rule.PropertyName);
            if (match.Success)
            {
                int address = int.Parse(match.Groups["address"].Value);
                int line = int.Parse(match.Groups["line"].Value);
                int maxLength = ImportExportExtensions.GetFirstValueByName(e.Rule.Parameters, "Length", 255);
                string addressLine = GetAddressLine(address, line);
                if (addressLine.Length > maxLength)
                {
                    value = ImportExportExtensions.RemoveFromEnd(value, addressLine.Length - maxLength);
                    e.Result.Code = ValidationCodes.AddressTooLong;
                    return false;
                }
            }

            return true;
        }

        private string GetAddressLine(int address, int untilLine)
        {
            if (address >= 1 && address <= 5 && untilLine >= 1 && untilLine <= 4)
            {
                var builder = new StringBuilder();
                for (int line = 1; line <= untilLine; line++)
                {
                    builder.AppendLine(GetRecordValue(string.Format(PROPERTYFORMAT_ADDRESS_LINE, address, line), ""));
                }

                return builder.ToString().Trim();
            }

            return "";
        }

        private bool IsValidCustomListValue(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The list type is the CustomListType member named like the helper's CardType;
                // Enum.Parse throws if no such member exists.
                CustomListType listType = (CustomListType)Enum.Parse(typeof(CustomListType), CardType.ToString());
                int index = 0;
                if (e.Rule != null && e.Rule.Parameters != null)
                {
                    // The rule's "Index" parameter picks which of the card type's lists to use,
                    // defaulting to 0.
                    index = ImportExportExtensions.GetFirstValueByName(e.Rule.Parameters, "Index", 0);
                }

                ICustomList customList = _companyFile.Application.CreateService<ICustomListService>(_companyFile).GetCustomListByTypeIndex(listType, index);
                if (customList != null)
                {
                    // Copied to a local because a ref parameter cannot be captured by the lambda
                    // below.
                    string compareValue = value;
                    // Matching is exact and case-sensitive, and SingleOrDefault throws if the list
                    // holds the same text twice.
                    ICustomListValue listValue = _companyFile.Application.CreateService<ICustomListValueService>(_companyFile)
                        .GetValuesByList(customList.Id)
                        .SingleOrDefault(v => v.Value == compareValue);
                    if (listValue != null)
                    {
                        // The text is replaced by the list value's id.
                        value = listValue.Id.ToString();
                        return true;
                    }
                }

                // A missing list or value clears the field and reports CustomListDoesNotExist.
                value = string.Empty;
                e.Result.Code = ValidationCodes.CustomListDoesNotExist;
                return false;
            }

            return true;
        }

        private ICurrency GetCurrencyByCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            // Null results are cached too, so an unknown code is looked up only once.
            if (!_currencyCache.ContainsKey(code))
            {
                var service = _companyFile.Application.CreateService<ICurrencyService>(_companyFile);
                _currencyCache.Add(code, service.GetCurrencyByCode(code));
            }

            return _currencyCache[code];
        }

        #endregion Private member functions

        /// <summary>
        /// Message factories for building IdentifierRules; OK always carries code None, which
        /// ValidateIdentifierCombinations treats as nothing to report.
        /// </summary>
        protected static CardValidationMessage OK(GetCard getCardBy)
        {
            return new CardValidationMessage() { Severity = Severity.OK, Code = ValidationCodes.None, GetCardBy = getCardBy };
        }

        protected static CardValidationMessage Warning(ValidationCodes code, GetCard getCardBy)
        {
            return new CardValidationMessage() { Severity = Severity.Warning, Code = code, GetCardBy = getCardBy };
        }

        protected static CardValidationMessage Error(ValidationCodes code, GetCard getCardBy)
        {
            return new CardValidationMessage() { Severity = Severity.Error, Code = code, GetCardBy = getCardBy };
        }

        /// <summary>
        /// Pairs an identifier's status with the card it resolved to, if any.
        /// </summary>
        protected class CardStatus
        {
            public CardStatus(IdStatus status, ICard card)
            {
                Status = status;
                Card = card;
            }

            public override string ToString()
            {
                return $"Status = {Status}; Card = {(Card != null ? Card.Id.ToString() : "null")}";
            }

            public IdStatus Status { get; set; }

            public ICard Card { get; set; }

            /// <summary>
            /// Null when no card was found; CardsAreDifferent skips such ids when comparing.
            /// </summary>
            public int? CardId 
            {
                get
                {
                    if (Card == null)
                    {
                        return null;
                    }

                    return Card.Id;
                }
            }
        }

        /// <summary>
        /// A pattern over the identify-by method, the duplicate mode and the three identifier
        /// statuses; lower scores mean closer matches.
        /// </summary>
        protected class CardRule
        {
            /// <summary>
            /// Any score at or above this value means the rule does not apply; sums that include a
            /// failure stay above it.
            /// </summary>
            public static readonly int FAILED_SCORE = 9999;
            /// <summary>
            /// Lazily built table shared by all rules, where _SCORES[check][rule] is the cost of a
            /// rule status accepting a condition status.
            /// </summary>
            static Dictionary<IdStatus, Dictionary<IdStatus, int>> _SCORES = null;

            public string RuleNumber { get; set; }
            public IdentifyBy IdentifyBy { get; set; }
            public DuplicateCheckMode DuplicateCheckMode { get; set; }

            public IdStatus CardIdStatus { get; set; }
            public IdStatus NameStatus { get; set; }
            public IdStatus RecordIdStatus { get; set; }
            /// <summary>
            /// When set, the rule also requires the cards found by its two non-blank identifiers to
            /// be different (true) or shared (false).
            /// </summary>
            public bool? DifferentCardsFound { get; set; }
            /// <summary>
            /// Optional step run on the helper when this rule is chosen.
            /// </summary>
            public Action<CardValidationHelper> Action;
            public CardValidationMessage Message { get; set; }

            public int GetMatchingScore(CardValidationCondition condition)
            {
                // Exact method and mode matches cost 0. A rule with CardIdThenNameThenRecordId or
                // NoAction acts as a wildcard costing 1 each, and any other mismatch adds
                // FAILED_SCORE; a flags mode must match exactly.
                var score = 0;
                bool success = false;
                List<KeyValuePair<CardStatus, CardRule>> updatedNameStatus = new List<KeyValuePair<CardStatus, CardRule>>();

                // Condition
                score += (IdentifyBy == condition.IdentifyBy ? 0 : (IdentifyBy == IdentifyBy.CardIdThenNameThenRecordId ? 1 : FAILED_SCORE));
                score += (DuplicateCheckMode == condition.DuplicateCheckMode ? 0 : (DuplicateCheckMode == DuplicateCheckMode.NoAction ? 1 : FAILED_SCORE));

                // Card identifiers
                score += GetStatusMatchingScore(CardIdStatus, condition.CardIdStatus.Status);
                // The rule's statuses must accept the card ID and record ID statuses; a composite
                // such as ExistingAny costs more than an exact status.
                score += GetStatusMatchingScore(RecordIdStatus, condition.RecordIdStatus.Status);

                // Names
                if (score < FAILED_SCORE)
                {
                    // Each name entry is tried. Matched entries add their cost and are tagged with
                    // this rule, and unmatched ones keep their previous tag. At least one entry
                    // must match or the rule fails.
                    foreach (var kvp in condition.NameStatus)
                    {
                        var sc = GetStatusMatchingScore(NameStatus, kvp.Key.Status);
                        if (sc >= FAILED_SCORE)
                        {
                            // If the rule's status does not cover the entry's status, the roles
                            // are swapped, so a rule status contained in the entry's also matches;
                            // a rule left at Unknown matches any entry this way.
                            sc = GetStatusMatchingScore(kvp.Key.Status, NameStatus);
                        }

                        if (sc < FAILED_SCORE)
                        {
                            // [kvp.Key.Card] is "CompatibleWith" [this.NameStatus]
                            score += sc;
                            updatedNameStatus.Add(new KeyValuePair<CardStatus, CardRule>(kvp.Key, this));
                            success = true;
                        }
                        else
                        {
                            updatedNameStatus.Add(kvp);
                        }
                    }
                }

                if (!success)
                {
                    score = FAILED_SCORE;
                }
                else
                {
                    // Validate the expected "DifferentCardsFound" value
                    if (DifferentCardsFound != null)
                    {
                        // Applies only when exactly two of the rule's statuses are non-blank,
                        // taken in the order CardId, RecordId, Name; with one or three, the
                        // expectation is ignored.
                        var nonBlankIdentifiers = GetNonBlankIdentifiers();
                        if (nonBlankIdentifiers.Count() == 2)
                        {
                            // For [condition], if [IdentifyBy.REF1] and [IdentifyBy.REF2] are found on different cards
                            bool check = condition.CardsAreDifferent(nonBlankIdentifiers.ElementAt(0), nonBlankIdentifiers.ElementAt(1));
                            if (check != DifferentCardsFound.Value)
                            {
                                // Returns before NameStatus is replaced, so a rule failing here
                                // leaves no tags.
                                return FAILED_SCORE;
                            }
                        }
                    }

                    // Here the name status will be updated
                    condition.NameStatus = updatedNameStatus;
                }

                return score;
            }

            private IEnumerable<IdentifyBy> GetNonBlankIdentifiers()
            {
                if (CardIdStatus != IdStatus.Blank)
                {
                    yield return IdentifyBy.CardId;
                }

                if (RecordIdStatus != IdStatus.Blank)
                {
                    yield return IdentifyBy.RecordId;
                }

                if (NameStatus != IdStatus.Blank)
                {
                    yield return IdentifyBy.Name;
                }
            }

            private static int GetStatusMatchingScore(IdStatus rule, IdStatus check)
            {
                lock (_lock)
                {
                    // Built once under the shared lock. For each condition status, every rule
                    // status containing all its bits gets the next cost in Enum.GetValues order,
                    // which is ascending value, and every other rule status gets FAILED_SCORE.
                    if (_SCORES == null || _SCORES.Count == 0)
                    {
                        _SCORES = new Dictionary<IdStatus, Dictionary<IdStatus, int>>();
                        foreach (IdStatus rv in Enum.GetValues(typeof(IdStatus)))
                        {
                            _SCORES.Add(rv, new Dictionary<IdStatus, int>());
                            var score = 0;
                            foreach (IdStatus cv in Enum.GetValues(typeof(IdStatus)))
                            {
                                if ((cv & rv) == rv)
                                {
                                    _SCORES[rv].Add(cv, score++);
                                }
                                else
                                {
                                    _SCORES[rv].Add(cv, FAILED_SCORE);
                                }
                            }
                        }
                    }
                }

                // For condition status ExistingSameType (4), the containing rule statuses are
                // ExistingSameType (4), ExistingAny (12) and NotBlank (14), costing 0, 1 and 2. A
                // Blank condition matches only a Blank rule, and a rule status of Unknown matches
                // only an Unknown condition.
                return _SCORES[check][rule];
            }

            public override string ToString()
            {
                // Diagnostic text; the placeholders are reordered so that RuleNumber ({7}) comes
                // first and NameStatus ({3}) comes before CardIdStatus ({2}).
                return string.Format(
                    "Rule# {7} : IdentifyBy = {0}, Mode = {1}, Name = {3}, CardId = {2}, RecordId = {4}, DifferentCardsFound = {5}, Message = [{6}]",
                    IdentifyBy, DuplicateCheckMode, CardIdStatus, NameStatus, RecordIdStatus, DifferentCardsFound, Message, RuleNumber);
            }
        }

        /// <summary>
        /// The current record's resolved identifiers that every CardRule is scored against; scoring
        /// replaces NameStatus.
        /// </summary>
        protected class CardValidationCondition
        {
            public IdentifyBy IdentifyBy { get; set; }
            public DuplicateCheckMode DuplicateCheckMode { get; set; }

            public CardStatus CardIdStatus { get; set; }

            public IEnumerable<KeyValuePair<CardStatus, CardRule>> NameStatus { get; set; }

            public CardStatus RecordIdStatus { get; set; }

            /// <summary>
            /// False when any id from the first identifier equals one from the second, and null ids
            /// never match. With the card ID on card 7 and names on cards 7 and 9, the result is
            /// false; with names only on card 9 it is true, and a blank card ID always gives true.
            /// </summary>
            public bool CardsAreDifferent(IdentifyBy by1, IdentifyBy by2)
            {
                if (by1 == by2)
                {
                    return false;
                }

                var c1ids = GetCardIds(by1);
                var c2ids = GetCardIds(by2);

                // "Different" meants none of the card IDs are same
                foreach (var id1 in c1ids)
                {
                    foreach (var id2 in c2ids)
                    {
                        if (id1 != null && id2 != null && id1.Value == id2.Value)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            private IEnumerable<int?> GetCardIds(IdentifyBy by)
            {
                // Card ID and record ID each give one possibly null id, and Name gives one per
                // entry; any other method gives none, which makes CardsAreDifferent return true.
                switch (by)
                {
                    case IdentifyBy.CardId:
                        yield return CardIdStatus?.CardId;
                        break;

                    case IdentifyBy.RecordId:
                        yield return RecordIdStatus?.CardId;
                        break;

                    case IdentifyBy.Name:
                        if (NameStatus != null)
                        {
                            foreach (var status in NameStatus)
                            {
                                yield return status.Key.CardId;
                            }
                        }
                        break;
                }
            }

            public override string ToString()
            {
                // Expects all three statuses to be set, as GetCardValidationCondition does.
                return string.Format("IdentifyBy = {0}, DuplicateCheckMode = {1}, Name = <{2}>, CardId = <{3}:{4}>, RecordId = <{5}:{6}>",
                    IdentifyBy, DuplicateCheckMode, string.Join(", ", NameStatus.Select(x => string.Format("{0}:{1}", x.Key.Status, x.Key.CardId)).ToArray()),
                    CardIdStatus.Status, CardIdStatus.CardId, RecordIdStatus.Status, RecordIdStatus.CardId
                    );
            }
        }

        /// <summary>
        /// Each single state is one bit and the composites are unions, so GetStatusMatchingScore
        /// can test containment with a bitwise AND; Unknown (0) is contained in every value.
        /// </summary>
        [Flags]
        protected enum IdStatus
        {
            /// <summary>
            /// The card Id has not been set up at all
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// Blank card Id
            /// </summary>
            Blank = (1 << 0),

            /// <summary>
            /// No existing card uses this card Id
            /// </summary>
            ExistingNone = (1 << 1),

            /// <summary>
            /// Card Id is already being used by an existing card of same card type
            /// </summary>
            ExistingSameType = (1 << 2),

            /// <summary>
            /// Card Id is already being used by an existing card of different card type
            /// </summary>
            ExistingDifferentType = (1 << 3),

            /// <summary>
            /// Any of the three non-blank validation rules accepts this card Id status
            /// </summary>
            NotBlank = (ExistingNone | ExistingSameType | ExistingDifferentType),

            /// <summary>
            /// Any of the two existing rules accepts this card Id status
            /// </summary>
            ExistingAny = (ExistingSameType | ExistingDifferentType),

            /// <summary>
            /// Any card Id status except an existing card of same card type
            /// </summary>
            NotExistingSameType = (ExistingNone | ExistingDifferentType)
        }
        
    }
}
