/*
 * Validates customer card rows during import. The constructor fixes the card type to customer and
 * keeps the data cache. InitializeCardTypeSpecificRules registers one or more validators per
 * customer field with the inherited validation manager. Each validator receives the field text by
 * reference, may rewrite it to a default, an id or an enum number, and returns false after setting
 * a result code. A static table of identifier rules is built once under a lock and shared by all
 * instances; it pairs each combination of identification mode, duplicate mode and name, card id
 * and record id status with a message and a card lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using System.Text.RegularExpressions;
using ARLive = VALNEVIK.Huxley.Utilities.ARLive;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class CardCustomerValidationHelper : CardValidationHelper
    {
        /// <summary>
        /// Shared by every instance. It stays null until the first read of IdentifierRules fills
        /// it, and it is rebuilt whenever it is found null or empty.
        /// </summary>
        private static IList<CardRule> IDENTIFIER_RULES;

        #region Private members declares
        /// <summary>
        /// Names of all payment-method fields. When the imported method description matches no
        /// stored method, every one of these goes to ClearNonEmptyFields.
        /// </summary>
        private static readonly string[] PAYMENTMETHOD_FIELDS = { "PaymentMethodId", "PaymentNotes"
                                                          , "CardName", "CardNumber"
                                                          , "BankNumber", "AccountNumber"
                                                          , "AccountName"};

        /// <summary>
        /// Fields passed to ClearNonEmptyFields for a Cash method: both the card fields and the
        /// bank fields.
        /// </summary>
        private static readonly string[] PAYMENTMETHOD_CASHTYPE_IGNOREFIELDS = { "CardName", "CardNumber"
                                                                           , "BankNumber", "AccountNumber", "AccountName" };

        /// <summary>
        /// For credit and debit card methods only the bank fields are passed, so card name and card
        /// number are left alone.
        /// </summary>
        private static readonly string[] PAYMENTMETHOD_CARDTYPE_IGNOREFIELDS = { "BankNumber", "AccountNumber", "AccountName" };

        /// <summary>
        /// For cheque methods only the card fields are passed, so bank and account details are left
        /// alone.
        /// </summary>
        private static readonly string[] PAYMENTMETHOD_CHEQUETYPE_IGNOREFIELDS = { "CardName", "CardNumber" };

        #endregion PrivateMembersDeclarations

        #region Constructors
        /// <summary>
        /// Source of the tax code map for ValidateTax and ValidateFreightTax. Each of those calls
        /// builds a new TaxCodeHelper from it.
        /// </summary>
        private IDataCache Cache { get; set; }
        /// <summary>
        /// Hands the company file and manager to the base constructor, then marks the helper as
        /// handling customers. The tax rules call Cache.GetItemMap without a null check, so the
        /// cache must be set before they run.
        /// </summary>
        public CardCustomerValidationHelper(ISAPICompanyFile companyFile, ImportValidationManager<ICard> validationManager,
                                            IDataCache cache)
            : base(companyFile, validationManager)
        {
            CardType = CardType.Customer;
            this.Cache = cache;
        }
        #endregion

        #region Override Implementation for CardValidationHelper
        /// <summary>
        /// Registers the customer-specific field rules, all at Information severity. Some
        /// properties get two rules: the payment method gets the length rule registered before
        /// ValidatePaymentMethod. The bank number gets ValidateBankNumber in Australia or
        /// ValidateBankAndBranch in New Zealand, never both, because the region tests exclude each
        /// other. For any other region no bank number, ABN or ABN branch rule is registered.
        /// </summary>
        protected override void InitializeCardTypeSpecificRules()
        {
            _validationManager.AddImportRule(ValidateBillingRate, Severity.Information,
                                            PROPERTY_BILLING_RATE);
            _validationManager.AddImportRule(ValidatePaymentDue, Severity.Information,
                                            PROPERTY_PAYMENT_TYPE);
            _validationManager.AddImportRule(ValidateDiscountDaysAccount, Severity.Information,
                                            PROPERTY_DAYS_DISCOUNT);
            _validationManager.AddImportRule(ValidateBalanceDueDay, Severity.Information,
                                            PROPERTY_DAYS_BAL_DUE);
            _validationManager.AddImportRule(ValidateDiscount, Severity.Information,
                                            PROPERTY_DISCOUNT_EARLYPAY);
            _validationManager.AddImportRule(ValidateTax, Severity.Information,
                                            PROPERTY_TAX_CODE);
            _validationManager.AddImportRule(ValidateCreditLimit, Severity.Information,
                                            PROPERTY_CREDIT_LIMIT);
            // The tax number only needs a length check, so the shared StringMaxLength rule is used
            // with IMP_TAX_NUM_Length as its code.
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Information,
                                            PROPERTY_TAX_NUMBER, ValidationCodes.IMP_TAX_NUM_Length);

            _validationManager.AddImportRule(ValidateVolumeDiscount, Severity.Information,
                                            PROPERTY_VOLUME_DISCOUNT);
            _validationManager.AddImportRule(ValidateSalesLayout, Severity.Information, PROPERTY_LAYOUT_TYPE);
            
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Information,
                                    PROPERTY_PAYMENT_METHOD, ValidationCodes.IMP_PMTMETHOD_Length);
            
            _validationManager.AddImportRule(ValidatePaymentMethod, Severity.Information,
                                                    PROPERTY_PAYMENT_METHOD, true);

            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Information,
                                    PROPERTY_PAYMENT_NOTES, ValidationCodes.IMP_CD_NOTES_Length);
            
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Information,
                                    PROPERTY_CARD_NAME, ValidationCodes.IMP_CARDNAME_Length);
            _validationManager.AddImportRule(ValidateCardNumber, Severity.Information,
                                    PROPERTY_CARD_NUMBER);
            
            if (Region == ComplianceRegion.Australia)
                _validationManager.AddImportRule(ValidateBankNumber, Severity.Information, PROPERTY_BANK_NUMBER);

            _validationManager.AddImportRule(ValidateAccountNumber, Severity.Information,
                                    PROPERTY_ACCT_NUMBER);
            
            _validationManager.AddImportRule(ValidateAccountName, Severity.Information,
                                    PROPERTY_ACCT_NAME);

            // Registered only for Australia. The two validators also test the region themselves
            // and return true for any other region.
            if (Region == ComplianceRegion.Australia)
            {
                _validationManager.AddImportRule(ValidateABN, Severity.Information, PROPERTY_ABN_NUMBER);
                _validationManager.AddImportRule(ValidateABNBranch, Severity.Information, PROPERTY_ABN_BRANCH);
            }
            if (Region == ComplianceRegion.NewZealand)
                _validationManager.AddImportRule(ValidateBankAndBranch, Severity.Information, PROPERTY_BANK_NUMBER);
            // The income account, comment, shipping method and print form rules are registered in
            // every region.
            _validationManager.AddImportRule(ValidateIncomeAccount, Severity.Information, PROPERTY_ACCT_ID);
            _validationManager.AddImportRule(ValidateSalesComment, Severity.Information, PROPERTY_COMMENT);
            _validationManager.AddImportRule(ValidateShipingMethod, Severity.Information, PROPERTY_SHIP_METHOD);
            _validationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Information,
                                    PROPERTY_PRINT_FORM, ValidationCodes.IMP_PRINT_FORM_Length);

            // Freight tax and delivery type are registered last. Both rewrite accepted input to an
            // id or an enum integer.
            _validationManager.AddImportRule(ValidateFreightTax, Severity.Information
                                            , PROPERTY_FREIGHT_TAX);
            _validationManager.AddImportRule(ValidateInvoiceDelivery, Severity.Information
                                            , PROPERTY_DELIVERY_TYPE);

        }

        /// <summary>
        /// Returns a fresh customer from the card service, so new cards created through this helper
        /// are customers.
        /// </summary>
        protected override ICard InternalCreateNewCard(IIntCardService serv)
        {
            return serv.GetNewCustomer();
        }

        /// <summary>
        /// Builds the shared table lazily on first access. The lock is on _lock, which the static
        /// initializer also takes; C# locks are reentrant for the same thread, so the nested lock
        /// inside InitializeIdentifierRules does not block. A list found empty is rebuilt on the
        /// next read.
        /// </summary>
        protected override IList<CardRule> IdentifierRules
        {
            get
            {
                lock (_lock)
                {
                    if (IDENTIFIER_RULES == null || IDENTIFIER_RULES.Count == 0)
                        InitializeIdentifierRules();
                    return IDENTIFIER_RULES;
                }
            }
        }

        /// <summary>
        /// Builds the whole identifier table in one pass. Each row gives a rule number, the
        /// IdentifyBy mode, the DuplicateCheckMode and the status of the name, card id and record
        /// id, in that order. It then gives an optional DifferentCardsFound flag, the message built
        /// by Message and, for some rows, an action. A code that Message does not know throws here,
        /// on the first access to IdentifierRules.
        /// </summary>
        private static void InitializeIdentifierRules()
        {
            lock (_lock)
            {

                // The new list is assigned before any row is added, because every AddCardRule call
                // appends to this static field.
                IDENTIFIER_RULES = new List<CardRule>();

                /*
                 * Not identify cards 
                 */
                AddCardRule("021", IdentifyBy.CardId, DuplicateCheckMode.AllowDuplicatesWarning,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null, // Different cards with either name, card id or record id
                    Message("E4", GetCard.Null)
                    );
                // Like the row above, a row with all identifiers blank ends in an error with
                // GetCard.Null: E5 for RecordId identification here, and E6 for NameAndRecordId in
                // the next row.
                AddCardRule("058", IdentifyBy.RecordId, DuplicateCheckMode.AllowDuplicatesWarning,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card id Provided
                    IdStatus.Blank, // Record id provided
                    null, // Different cards with either name, card id or record id
                    Message("E5", GetCard.Null)
                    );

                AddCardRule("098", IdentifyBy.NameAndRecordId, DuplicateCheckMode.AllowDuplicatesWarning,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card id Provided
                    IdStatus.Blank, // Record id provided
                    null, // Different cards with either name, card id or record id
                    Message("E6", GetCard.Null)
                    );

                /*
                 * Identify by name only. Card Id and record Id are not provided. 
                 */
                AddCardRule("023.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));

                // Name only, under CardId identification and the error mode: a name already used
                // by a customer gives E7 (row above), while a name no customer uses creates a new
                // card.
                AddCardRule("023.a.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                // Under DoNotAllowDuplicatesWarningSameType, the customer already holding that
                // name is loaded (GetCard.ByName) instead of raising an error.
                AddCardRule("023.b.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByName));
                AddCardRule("023.b.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                // In Unknown mode, a non-blank name with no other identifier gives a new card
                // whether or not the name exists.
                AddCardRule("023.c", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.NotBlank, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                /*
                 * Identify by unique card name or Card Id, either provided 
                 */
                AddCardRule("027.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                   IdStatus.Blank, // Name provided
                   IdStatus.ExistingAny,
                   IdStatus.Blank,
                   null,
                   Message("E7", GetCard.Null));
                // Card id only, name blank, under the error mode: a card id used by any card type
                // gives E7 (row above), and an unknown one gives E8 rather than a new card.
                AddCardRule("027.a.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                // Under WarningSameType, a card id held by a customer loads that card. A card id
                // held by another card type gives E11, and an unknown card id gives E8.
                AddCardRule("027.b.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByCardId)); 
                AddCardRule("027.b.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingDifferentType,
                    IdStatus.Blank,
                    null,
                    Message("E11", GetCard.Null));
                AddCardRule("027.b.3", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                // In Unknown mode, a card id alone gives E8 and no card.
                AddCardRule("027.c", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.Blank, // Name provided
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique record id only. CardName and CardId are not required 
                 */
                AddCardRule("031.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card Id Provided
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                // Record id only mirrors the card id group: under the error mode an existing
                // record id gives E7 and an unknown one gives E8.
                AddCardRule("031.a.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card Id Provided
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                // A record id belonging to a different card type gives E81, whereas a
                // different-type card id gives E11.
                AddCardRule("031.b.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card Id Provided
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                // A record id belonging to a customer loads that customer with GetCard.ByRecordId.
                AddCardRule("031.b.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card Id Provided
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("031.b.3", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card Id Provided
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                AddCardRule("031.c", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank, // Card Id Provided
                    IdStatus.NotBlank,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique combination of name and card Id
                 */
                // - Name match
                // -- Card Id match 
                AddCardRule("035.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // Name and card id, error mode: a name not used by a customer, together with an
                // unused card id, creates the card as imported.
                AddCardRule("035.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));
                // A new name whose card id is already taken still creates a card, but with warning
                // W10 and the DefaultCardId action attached to the rule.
                AddCardRule("035.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId());

                // Under WarningSameType, an existing customer name wins and the card is loaded by
                // name, whatever the card id.
                AddCardRule("035.b.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByName));
                AddCardRule("035.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("035.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                    );


                // In Unknown mode even an existing name gives a new card. The card id status alone
                // chooses between OK and W10 with DefaultCardId.
                AddCardRule("035.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("035.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId());
                AddCardRule("035.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("035.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId());


                /*
                 * Identify by unique combination of name and record id
                 */
                // - Name match
                // -- Record Id match 
                AddCardRule("040.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    null,
                    Message("E7", GetCard.Null));
                // Name and record id under CardId identification: the record id only has to be
                // non-blank. The result follows the name status as in the name-only rows: E7 or a
                // new card here, and load by name or a new card under WarningSameType.
                AddCardRule("040.a.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));

                AddCardRule("040.b.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.ByName));
                AddCardRule("040.b.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));


                // In Unknown mode, a name plus a record id gives a new card.
                AddCardRule("040.c", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));

                /*
                 * Identify by unique combination of name, card id and record id
                 */
                // - Name not provided
                // -- Record Id match 
                AddCardRule("044.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                // Name blank, card id and record id given: the record id status decides, and an
                // unknown record id gives E8.
                AddCardRule("044.a.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                // Rows 044.b.1-1 and 044.b.1-2 differ only in DifferentCardsFound: with false the
                // customer is loaded by record id, with true the row gives E8.
                AddCardRule("044.b.1-1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    IdStatus.ExistingSameType,
                    false,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("044.b.1-2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    IdStatus.ExistingSameType,
                    true,
                    Message("E8", GetCard.Null));
                // An unused card id together with a customer's record id still loads the customer
                // by record id.
                AddCardRule("044.b.1-3", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("044.b.2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("044.b.3", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                // In Unknown mode, a card id and record id without a name give E8.
                AddCardRule("044.c", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.NotBlank,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique combination of name, card id and record id
                 */
                // - Name match
                // -- Card Id match 
                // -- Record Id match 
                AddCardRule("050.a.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.ExistingSameType,
                    IdStatus.NotBlank,
                    IdStatus.NotBlank,
                    null,
                    Message("E7", GetCard.Null));
                // All three identifiers under the error mode: the outcomes match the
                // name-and-card-id rows, with the record id only required to be non-blank.
                AddCardRule("050.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("050.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType,
                    IdStatus.ExistingAny,
                    IdStatus.NotBlank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                );


                AddCardRule("050.b.1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.ExistingSameType,
                    IdStatus.NotBlank,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.ByName));
                AddCardRule("050.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("050.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType,
                    IdStatus.ExistingAny,
                    IdStatus.NotBlank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                    );

                // In Unknown mode the name status again does not matter. A taken card id gives W10
                // with DefaultCardId, and a free one gives OK with a new card.
                AddCardRule("050.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.ExistingSameType,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("050.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.ExistingSameType,
                    IdStatus.ExistingAny,
                    IdStatus.NotBlank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                    );
                AddCardRule("050.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.NotExistingSameType,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("050.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.Unknown,
                    IdStatus.NotExistingSameType,     
                    IdStatus.ExistingAny,
                    IdStatus.NotBlank,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                    );


                /*
                 * Identify by name only, card id and record id not provided.
                 */
                AddCardRule("060.a.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // From here the rows use IdentifyBy.RecordId. With only a name, the results repeat
                // the CardId name-only rows: E7 or a new card under the error mode, and load by
                // name or a new card under WarningSameType.
                AddCardRule("060.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                AddCardRule("060.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.ExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByName));
                AddCardRule("060.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType, // Name provided
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                /*
                 * Identify by unique card Id only, name is required.
                 */
                // - Name not provided
                AddCardRule("064.1.a", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // Card id only under RecordId identification has the same outcomes as group 027.
                // Under the error mode it gives E7 or E8; under WarningSameType it loads by card
                // id or gives E11 or E8.
                AddCardRule("064.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                AddCardRule("064.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByCardId));
                AddCardRule("064.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingDifferentType,
                    IdStatus.Blank,
                    null,
                    Message("E11", GetCard.Null));
                AddCardRule("064.b.3", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique record Id only.
                 */
                // - Name not provided
                AddCardRule("068.a.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                // Record id only: E7 or E8 under the error mode, and under WarningSameType load by
                // record id, E81 or E8.
                AddCardRule("068.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                AddCardRule("068.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("068.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("068.b.3", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank, // Name provided
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique card id and name, either provided
                 */

                AddCardRule("073.a.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // With a name present, an unused card id under the error mode creates a new card
                // instead of giving E8.
                AddCardRule("073.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                AddCardRule("073.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByCardId));
                AddCardRule("073.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingDifferentType,
                    IdStatus.Blank,
                    null,
                    Message("E11", GetCard.Null));
                // Under WarningSameType, a name plus an unused card id also creates a new card,
                // while a customer's card id loads that card (073.b.1).
                AddCardRule("073.b.3", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));
               

                AddCardRule("078.a.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                // Name plus record id: an unused record id creates a new card, and an existing one
                // gives E7 under the error mode.
                AddCardRule("078.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("OK", GetCard.NewCard));

                AddCardRule("078.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("078.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("078.b.3", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("OK", GetCard.NewCard));

                // Card id plus record id without a name: the card id status decides, and an unused
                // card id gives E8.
                AddCardRule("082.a.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    IdStatus.NotBlank,
                    null,
                    Message("E7", GetCard.Null));
                AddCardRule("082.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("E8", GetCard.Null));

                AddCardRule("082.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingSameType,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.ByCardId));
                AddCardRule("082.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingDifferentType,
                    IdStatus.NotBlank,
                    null,
                    Message("E11", GetCard.Null));
                AddCardRule("082.b.3", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("E8", GetCard.Null));

                AddCardRule("087.a.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    IdStatus.NotBlank,
                    null,
                    Message("E7", GetCard.Null));
                // All three identifiers given: an unused card id together with a name creates a
                // new card.
                AddCardRule("087.a.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("087.b.1", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingSameType,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.ByCardId));
                AddCardRule("087.b.2", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingDifferentType,
                    IdStatus.NotBlank,
                    null,
                    Message("E11", GetCard.Null));
                AddCardRule("087.b.3", IdentifyBy.RecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.NotExistingSameType,
                    IdStatus.NotBlank,
                    null,
                    Message("OK", GetCard.NewCard));
                

                /*
                 * Identify by unique combination of Name and recordId, ignoring cardid
                 */
                AddCardRule("100.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // The IdentifyBy.NameAndRecordId rows begin here. With only a name, the outcomes
                // repeat the name-only rows of the other modes.
                AddCardRule("100.a.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotExistingSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                AddCardRule("100.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByName));
                AddCardRule("100.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotExistingSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                /*
                 * Identify by unique combination of Name and recordId
                 * Card Id provided
                 */
                // - name not provided
                AddCardRule("104.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // Card id only: E7 or E8 under the error mode, and under WarningSameType load by
                // card id, E11 or E8.
                AddCardRule("104.a.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                AddCardRule("104.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByCardId));
                AddCardRule("104.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingDifferentType,
                    IdStatus.Blank,
                    null,
                    Message("E11", GetCard.Null));
                AddCardRule("104.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique combination of Name and recordId, ignoring cardid
                 */
                // - name not provided
                AddCardRule("108.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError, 
                    IdStatus.Blank,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                AddCardRule("108.a.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                // Record id only: a customer's record id loads by record id, another type's gives
                // E81, and an unused one gives E8.
                AddCardRule("108.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("108.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("108.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                /*
                 * Identify by unique Name and recordId, cardId is required
                 * Name and cardId are provided
                 */
                AddCardRule("113.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    IdStatus.Blank,
                    null,
                    Message("E7", GetCard.Null));
                // Name and card id with an unused card id create a new card under both duplicate
                // modes.
                AddCardRule("113.a.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));
                
                AddCardRule("113.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingSameType,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.ByCardId));
                AddCardRule("113.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingDifferentType,
                    IdStatus.Blank,
                    null,
                    Message("E11", GetCard.Null));
                AddCardRule("113.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.Blank,
                    null,
                    Message("OK", GetCard.NewCard));

                /*
                 * Identify by unique Name and recordId, cardId is required
                 * cardId not provided
                 * Record Id Provided
                 */
                AddCardRule("117.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                // Name and record id with an unused record id create a new card under both
                // duplicate modes.
                AddCardRule("117.a.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("OK", GetCard.NewCard));

                AddCardRule("117.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("117.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("117.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.Blank,
                    IdStatus.ExistingNone,
                    null,
                    Message("OK", GetCard.NewCard));

                /*
                 * Identify by unique Name and recordId, cardId is required
                 * Name not provided
                 * Card Id and Record Id Provided
                 */
                AddCardRule("121.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    null,
                    Message("E7", GetCard.Null));
                AddCardRule("121.a.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));

                // Card id and record id without a name: a customer's record id loads that card by
                // record id, and an unused one gives E8.
                AddCardRule("121.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("121.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("121.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.Blank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    null,
                    Message("E8", GetCard.Null));
               
                /*
                 * Identify by unique combination of Name, recordId and Card id
                 * Name Provided
                 * Card Id Provided
                 * Record Id Provided
                 */
                AddCardRule("127.a.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                   IdStatus.NotBlank,
                   IdStatus.NotBlank,
                   IdStatus.ExistingSameType,
                    null,
                   Message("E7", GetCard.Null));
                // All three identifiers given under NameAndRecordId: it is the record id whose
                // existence is tested. An unused record id creates a new card, with W10 and
                // DefaultCardId when the card id is already taken.
                AddCardRule("127.a.2-1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.NotExistingSameType,
                    null,
                    Message("OK", GetCard.NewCard));
                AddCardRule("127.a.2-2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesError,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    IdStatus.NotExistingSameType,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                );


                // Under WarningSameType, a customer's record id loads that card whatever the name
                // and card id are.
                AddCardRule("127.b.1", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingSameType,
                    null,
                    Message("OK", GetCard.ByRecordId));
                AddCardRule("127.b.2", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.NotBlank,
                    IdStatus.ExistingDifferentType,
                    null,
                    Message("E81", GetCard.Null));
                AddCardRule("127.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingNone,
                    IdStatus.NotExistingSameType,
                    null,
                    Message("OK", GetCard.NewCard));
                
                // Same pattern as 127.a.2-2: a taken card id with an unused record id gives W10
                // and the DefaultCardId action.
                AddCardRule("127.b.3", IdentifyBy.NameAndRecordId, DuplicateCheckMode.DoNotAllowDuplicatesWarningSameType,
                    IdStatus.NotBlank,
                    IdStatus.ExistingAny,
                    IdStatus.NotExistingSameType,
                    null,
                    Message("W10", GetCard.NewCard),
                    h => h.DefaultCardId()
                );

            }
        }


        /// <summary>
        /// Maps the short codes used in the table to CardValidationMessage values: OK, the errors
        /// E4 to E8, E11 and E81, and the warnings W9 and W10. Each message carries its validation
        /// code and the GetCard choice. Matching is case-insensitive through ToUpper. Any other
        /// code throws ArgumentException, and a null code throws on the ToUpper call.
        /// </summary>
        private static CardValidationMessage Message(string erroNumber, GetCard getCardBy)
        {
            switch (erroNumber.ToUpper())
            {
                case "OK":
                    return CardValidationHelper.OK(getCardBy);
                case "E4":
                    return CardValidationHelper.Error(ValidationCodes.IMP_DONT_IDENTIFY_ERR1, getCardBy);
                case "E5":
                    return CardValidationHelper.Error(ValidationCodes.IMP_DONT_IDENTIFY_ERR2, getCardBy);
                case "E6":
                    return CardValidationHelper.Error(ValidationCodes.IMP_CARDID_DONT_IDENTIFY_ERR3, getCardBy);
                case "E7":
                    return CardValidationHelper.Error(ValidationCodes.IMP_DUPLICATE_ERROR, getCardBy);
                case "E8":
                    return CardValidationHelper.Error(ValidationCodes.IMP_NEW_RECORDID_ERROR, getCardBy);
                case "W9":
                    return CardValidationHelper.Warning(ValidationCodes.IMP_DUPLICATE_DIFF_TYPE_WARN, getCardBy);
                case "W10":
                    return CardValidationHelper.Warning(ValidationCodes.IMP_DUPLICATE_WARN, getCardBy);
                case "E11":
                    return CardValidationHelper.Error(ValidationCodes.IMP_WARN_DIFFTYPE_CARD_ID, getCardBy);
                case "E81":
                    return CardValidationHelper.Error(ValidationCodes.IMP_BASE_CUST_SUPP_TYPE_ERR1, getCardBy);

            }
            throw new ArgumentException("Error number not defined: " + erroNumber, "erroNumber");
        }

        /// <summary>
        /// Creates a rule with no action, appends it to IDENTIFIER_RULES and returns it. The list
        /// must already exist, so this is only called from InitializeIdentifierRules after the new
        /// list has been assigned.
        /// </summary>
        private static CardRule AddCardRule(string ruleNumber,
            IdentifyBy identifyBy, DuplicateCheckMode mode,
            IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus,
            bool? differentCardsFound,
            CardValidationMessage message)
        {
            var rule = new CardRule
            {
                RuleNumber = ruleNumber,
                IdentifyBy = identifyBy,
                DuplicateCheckMode = mode,
                CardIdStatus = cardIdStatus,
                NameStatus = nameStatus,
                RecordIdStatus = recordIdStatus,
                DifferentCardsFound = differentCardsFound,
                Message = message,
                Action = null
            };

            IDENTIFIER_RULES.Add(rule);
            return rule;
        }

        /// <summary>
        /// Variant for rows with an action. It reuses the first overload, so the rule is added to
        /// the list before Action is set on the returned rule.
        /// </summary>
        private static CardRule AddCardRule(string ruleNumber,
            IdentifyBy identifyBy, DuplicateCheckMode mode,
            IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus,
            bool? cardIdRecordIdDiffCard,
            CardValidationMessage message, Action<CardValidationHelper> action)
        {
            var rule = AddCardRule(ruleNumber, identifyBy, mode, nameStatus, cardIdStatus, recordIdStatus,
                cardIdRecordIdDiffCard,
                message);
            rule.Action = action;
            return rule;
        }

        #endregion Base Class Overridden methods

        #region Private helper methods

        /// <summary>
        /// Billing rate. Blank input is accepted; when there is no existing card it becomes the
        /// Default parameter (0.0 unless configured), while an update keeps the blank. Non-numeric
        /// text, or a decimal below zero, is replaced by the default with IMP_BILLRATE_VAL and the
        /// rule fails, on updates as well as inserts.
        /// </summary>
        private bool ValidateBillingRate(ref string value, ImportRuleArgs e)
        {
            if (String.IsNullOrEmpty(value))
            {
                if (!(e.ExistingEntity is ICard))
                {
                    value = e.Rule.Parameters.GetFirstValueByName("Default", "0.0");
                }
                return true;
            }

            if (!value.IsDouble())
            {
                value = e.Rule.Parameters.GetFirstValueByName("Default", "0.0");
                e.Result.Code = ValidationCodes.IMP_BILLRATE_VAL;
                return false;
            }

            // The negative check only runs when IsDecimal also accepts the text. A value that
            // IsDouble accepts but IsDecimal rejects passes unchanged.
            if (value.IsDecimal())
            {
                decimal? dblvalue = value.ToDecimal();
                if (dblvalue.HasValue && dblvalue.Value < 0)
                {
                    value = e.Rule.Parameters.GetFirstValueByName("Default", "0.0");
                    e.Result.Code = ValidationCodes.IMP_BILLRATE_VAL;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Payment type. The default, 5 or the Default parameter, applies only to new records; for
        /// updates it is blank. The text is converted with -1 passed as the fallback, and the
        /// result must be a declared TermsPaymentType member. On failure the default is put back,
        /// and the error code is the update variant when an entity exists and the insert variant
        /// otherwise.
        /// </summary>
        private bool ValidatePaymentDue(ref string value, ImportRuleArgs e)
        {
            string defPmtType = e.ExistingEntity == null ? e.Rule.Parameters.GetFirstValueByName("Default", "5") : "";
            if (String.IsNullOrEmpty(value))
            {
                value = defPmtType;
                return true;
            }

            //Enum defined value before 0 will get invalid value
            var intValue = value.ToInteger(-1);
            if (!Enum.IsDefined(typeof (TermsPaymentType), intValue))
            {
                value = defPmtType;
                e.Result.Code = e.ExistingEntity != null ? ValidationCodes.IMP_PMTDUE_VAL_UPDATE_ERROR : ValidationCodes.IMP_PMTDUE_VAL;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Discount days. The default is 1 when GetPaymentTypeFromRecord returns CreditCard or
        /// NoCreditTerms, and 0 otherwise. Blank input becomes that default only for new records.
        /// Values outside 0 to 999, such as 1000, are replaced by the default. The error code
        /// depends on the duplicate-check Mode, not on whether the card exists.
        /// </summary>
        private bool ValidateDiscountDaysAccount(ref string value, ImportRuleArgs e)
        {
            var pmtType = GetPaymentTypeFromRecord(e.ExistingEntity as ICustomer);
            string defaultDays = "0";
            if (pmtType == TermsPaymentType.CreditCard || pmtType == TermsPaymentType.NoCreditTerms)
                defaultDays = "1";

            if (String.IsNullOrEmpty(value))
            {
                if (e.ExistingEntity == null)
                    value = defaultDays;
                return true;
            }

            // Text that does not convert takes the -1 fallback and so fails the range test, the
            // same as 1000.
            int intVal = value.ToInteger(-1);

            if (intVal < 0 || intVal > 999)
            {
                value = defaultDays;
                e.Result.Code = (Mode == DuplicateCheckMode.Unknown)
                    ? ValidationCodes.IMP_DUPCHECK_ERROR_DAYS
                    : ValidationCodes.IMP_DUPCHECK_ERROR_UPDATE_DAYS;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Balance due day. Blank input becomes EOM for CreditCard or NoCreditTerms payment types
        /// and 30 otherwise, for new and existing cards alike. A value outside 0 to 999, or one
        /// rejected by CommonImportRules.IsDouble, is replaced the same way, and the code depends
        /// on whether an entity exists. The || chain stops early, so IsDouble, which takes the
        /// value by ref, only sees text whose integer form is already in range.
        /// </summary>
        private bool ValidateBalanceDueDay(ref string value, ImportRuleArgs e)
        {
            var pmtType = GetPaymentTypeFromRecord(e.ExistingEntity as ICustomer);
            if (String.IsNullOrEmpty(value))
            {
                if (pmtType == TermsPaymentType.NoCreditTerms || pmtType == TermsPaymentType.CreditCard)
                {
                    value = "EOM";
                }
                else
                {
                    value = "30";
                }
                return true;
            }

            int intVal = -1;

            intVal = value.ToInteger(-1);
            if (intVal < 0 || intVal > 999 || !CommonImportRules.IsDouble(ref value, e))
            {
                if (e.ExistingEntity == null)
                    e.Result.Code = ValidationCodes.IMP_BALDUEDAY_VAL;
                else
                    e.Result.Code = ValidationCodes.IMP_BALDUEDAY_VAL_UPDATE;

                if (pmtType == TermsPaymentType.NoCreditTerms || pmtType == TermsPaymentType.CreditCard)
                {
                    value = "EOM";
                }
                else
                {
                    value = "30";
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Early-payment discount. Blank input becomes the Default parameter (0 if unset) for new
        /// records and stays blank for updates. Text that CommonImportRules.IsDouble rejects is
        /// replaced the same way and gets the update or insert code.
        /// </summary>
        private bool ValidateDiscount(ref string value, ImportRuleArgs e)
        {
            string defaultValue = e.ExistingEntity == null
                                      ? e.Rule.Parameters.GetFirstValueByName("Default", "0")
                                      : "";
            if (String.IsNullOrEmpty(value))
            {
                value = defaultValue;
                return true;
            }
            else
            {
                if (!CommonImportRules.IsDouble(ref value, e))
                {
                    value = defaultValue;
                    e.Result.Code = (e.ExistingEntity != null)
                                        ? ValidationCodes.IMP_DISCEARLYPAY_VAL_UPDATE
                                        : ValidationCodes.IMP_DISCEARLYPAY_VAL;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tax code. The default code is S in New Zealand and GST elsewhere unless the Default
        /// parameter overrides it, and it is turned into an id string. If the map lacks that code,
        /// the nullable id's ToString gives an empty string; updates also use a blank default. A
        /// valid code is replaced by its id, so a code the map resolves to 7 is stored as "7". An
        /// unknown code gets the default and IMP_TAXCODE_VAL or its update variant.
        /// </summary>
        private bool ValidateTax(ref string value, ImportRuleArgs e)
        {
            var helper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            string defTaxCode = Region == ComplianceRegion.NewZealand ? "S" : "GST";
            string defaultValue =
                e.ExistingEntity == null
                    ? helper.GetTaxCodeIdByCode(e.Rule.Parameters.GetFirstValueByName("Default", defTaxCode)).
                          ToString()
                    : "";

            if (String.IsNullOrEmpty(value))
            {
                value = defaultValue;
                return true;
            }

            int? taxCodeId;

            // Assigns and tests the lookup in one expression. taxCodeId keeps the id for the
            // success path.
            var isValid = (taxCodeId = helper.GetTaxCodeIdByCode(value)).HasValue;

            if (!isValid)
            {
                value = defaultValue;
                e.Result.Code = (e.ExistingEntity != null) ? ValidationCodes.IMP_TAXCODE_VAL_UPDATE : ValidationCodes.IMP_TAXCODE_VAL;
                return false;
            }
            value = taxCodeId.ToString();
            return true;
        }

        /// <summary>
        /// Same lookup and defaults as ValidateTax. Only the error codes differ: IMP_FRGT_TAX_CODE
        /// and its update variant.
        /// </summary>
        private bool ValidateFreightTax(ref string value, ImportRuleArgs e)
        {          
            string defTaxCode = Region == ComplianceRegion.NewZealand ? "S" : "GST";         

            var helper = new TaxCodeHelper(Cache.GetItemMap<ITaxCode>());
            string defaultValue =
                e.ExistingEntity == null
                    ? helper.GetTaxCodeIdByCode(e.Rule.Parameters.GetFirstValueByName("Default", defTaxCode)).ToString()
                    : "";

            if (String.IsNullOrEmpty(value))
            {
                value = defaultValue;
                return true;
            }

            int? taxCodeId;

            var isValid = (taxCodeId = helper.GetTaxCodeIdByCode(value)).HasValue;

            if (!isValid)
            {
                value = defaultValue;
                e.Result.Code = (e.ExistingEntity != null) ? ValidationCodes.IMP_FRGT_TAX_CODE_UPDATE : ValidationCodes.IMP_FRGT_TAX_CODE;
                return false;
            }
            value = taxCodeId.ToString();
            return true;
        }

        /// <summary>
        /// Validates the CreditLimit
        /// </summary>
        private bool ValidateCreditLimit(ref string value, ImportRuleArgs e)
        {
            // Blank input becomes the Default parameter (0.00 if unset), even when an existing
            // card is being updated.
            if (String.IsNullOrEmpty(value))
            {
                value = e.Rule.Parameters.GetFirstValueByName("Default", "0.00");
                return true;
            }

            // Invalid currency text is cleared on updates and reset to the default on inserts,
            // each with its own code.
            if (!CommonImportRules.IsCurrency(ref value, e))
            {
                if (e.ExistingEntity != null)
                {

                    value = "";
                    e.Result.Code = ValidationCodes.IMP_CREDLIMIT_VAL_UPDATE;
                }
                else
                {
                    value = e.Rule.Parameters.GetFirstValueByName("Default", "0.00");
                    e.Result.Code = ValidationCodes.IMP_CREDLIMIT_VAL;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Volume discount. Blank input becomes the default (0) only for new records. Other text
        /// must lie within the Min and Max parameters, 0.00 and 99.99 unless configured, so 100
        /// fails. Failing text is replaced by the default on inserts and by blank on updates.
        /// </summary>
        private bool ValidateVolumeDiscount(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = e.ExistingEntity == null ? e.Rule.Parameters.GetFirstValueByName("Default", "0") : "";
                return true;
            }
            var min = e.Rule.Parameters.GetFirstValueByName("Min", 0.00);
            var max = e.Rule.Parameters.GetFirstValueByName("Max", 99.99);

            if (!value.IsInRange(min, max))
            {
                value = e.ExistingEntity == null ? e.Rule.Parameters.GetFirstValueByName("Default", "0") : "";
                e.Result.Code = e.ExistingEntity != null ?
                        ValidationCodes.IMP_VOLDISC_VAL_UPDATE : ValidationCodes.IMP_VOLDISC_VAL;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sales layout; virtual, so subclasses can replace it. It reads company settings on every
        /// call to get DefaultSaleLayout, which is used for new records only. Text that
        /// ToInvoiceLayout cannot map is replaced by that default with IMP_LAYOUT_VAL. A mapped
        /// layout is stored as its enum integer.
        /// </summary>
        protected virtual bool ValidateSalesLayout(ref string value, ImportRuleArgs e)
        {
            var service = _companyFile.Application.CreateService<ICompanySettingsService>(_companyFile);
            var settings = (IIntCompanySettings)service.GetSettings();
            string defLayout = e.ExistingEntity == null ? settings.DefaultSaleLayout.ToString() : "";

            if (String.IsNullOrEmpty(value))
            {
                value = defLayout;
                return true;
            }

            var salesType = value.ToInvoiceLayout();

            if (salesType == null)
            {
                e.Result.Code = ValidationCodes.IMP_LAYOUT_VAL;
                value = defLayout;
                return false;
            }

            value = ((int)salesType.Value).ToString();

            return true;
        }


        /// <summary>
        /// Works out the payment type that the day rules compare against. The payment type field of
        /// the row being imported comes first, converted with the -1 fallback and cast to the enum.
        /// Next come the existing customer's credit terms, and NoCreditTerms is used when neither
        /// is available. The null-conditional makes a null or non-customer existing card fall
        /// through to NoCreditTerms. ValidatePaymentDue is registered before the day rules that
        /// call this.
        /// </summary>
        private TermsPaymentType GetPaymentTypeFromRecord(ICustomer existingCard)
        {
            string pmtTypeStr = GetRecordValue(PROPERTY_PAYMENT_TYPE, "");
            if (!String.IsNullOrEmpty(pmtTypeStr))
            {
                return (TermsPaymentType)pmtTypeStr.ToInteger(-1);
            }

            var sellingDetails = existingCard?.SellingDetails;
            if (sellingDetails == null)
                return TermsPaymentType.NoCreditTerms;

            return sellingDetails.CreditTerms.PaymentType ?? TermsPaymentType.NoCreditTerms;
        }


        /// <summary>
        /// Payment method. The text must equal the Description of a single stored payment method,
        /// and SingleOrDefault throws InvalidOperationException if two share it. With no match, all
        /// payment-method fields go to ClearNonEmptyFields and the rule fails at Information
        /// severity. With a match, the value becomes the method id, and the fields that the method
        /// type does not use are passed for clearing; other types clear nothing. Blank input passes
        /// untouched.
        /// </summary>
        protected virtual bool ValidatePaymentMethod(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value))
            {
                var pmInService = _companyFile.Application.CreateService<IPaymentMethodService>(_companyFile);

                // Copying to a local keeps the ref parameter out of the lambda; C# does not allow
                // a lambda to capture a ref parameter.
                var description = value;
                var record = pmInService.GetAllItems().SingleOrDefault(x => x.Description == description);

                if (record == null)
                {
                    value = "";
                    ClearNonEmptyFields(PAYMENTMETHOD_FIELDS);
                    e.Result.Code = ValidationCodes.IMP_PMTMETHOD_EXIST;
                    e.Result.Severity = Severity.Information;
                    return false;
                }
                else
                {
                    value = record.Id.ToString();
                    switch (record.Type)
                    {
                        case PaymentType.Cash:
                            ClearNonEmptyFields(PAYMENTMETHOD_CASHTYPE_IGNOREFIELDS);
                            break;
                        case PaymentType.CreditCard:
                        case PaymentType.DebitCard:
                            ClearNonEmptyFields(PAYMENTMETHOD_CARDTYPE_IGNOREFIELDS);
                            break;
                        case PaymentType.Cheque:
                            ClearNonEmptyFields(PAYMENTMETHOD_CHEQUETYPE_IGNOREFIELDS);
                            break;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Australian bank number: six digits in two groups of three, with an optional hyphen,
        /// normalized to the hyphenated form, so 123456 becomes 123-456. A Pattern parameter
        /// replaces the expression but must define groups p1 and p2, or the formatted value comes
        /// out as just the hyphen. Text that does not match is cleared and the rule fails.
        /// </summary>
        private bool ValidateBankNumber(ref string value, ImportRuleArgs e)
        {
            if (Region == ComplianceRegion.Australia && !String.IsNullOrEmpty(value))
            {
                string pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", @"^(?<p1>[0-9]{3})-?(?<p2>[0-9]{3})$");
                var m = Regex.Match(value, pattern);
                if (!m.Success)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_BANK_NUMBER;
                    return false;
                }
                value = String.Format("{0}-{1}", m.Groups["p1"].Value, m.Groups["p2"].Value);
            }
            return true;
        }
        /// <summary>
        /// Card number keeps only the last four characters. Longer text is cut, so 1234567890
        /// becomes 7890, with a warning carrying 4, and the method returns false without the digit
        /// check. Text of four characters or fewer must be digits only, otherwise it is cleared.
        /// Because of the Trim call a null value throws rather than counting as empty, and the
        /// length test uses the untrimmed text.
        /// </summary>
        private static bool ValidateCardNumber(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value.Trim()))
            {
                if (value.Length > 4)
                {
                    value = value.Substring((value.Length - 4), 4);
                    e.Result.Code = ValidationCodes.IMP_L4DIGITS_LEN_WARN;
                    e.Result.Parameters = new Object[] { 4 };
                    return false;
                }
                var pattern = @"^[0-9]*$";
                if (!Regex.IsMatch(value, pattern))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_L4DIGITS_VAL_WARN;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Account number length limit: 9 for Australia and 19 for New Zealand unless Length is
        /// configured, and 0 elsewhere, so there any text is cut to empty. Over-long text is
        /// truncated and its code set. The text is then matched against a pattern: up to nine
        /// digits for Australia, a fixed dashed layout for New Zealand, and an empty pattern that
        /// matches anything elsewhere. A mismatch clears the value and adds a result.
        /// </summary>
        protected Boolean ValidateAccountNumber(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value))
            {
                int intLength = e.Rule.Parameters.GetFirstValueByName("Length", Region == ComplianceRegion.Australia ? 9 : Region == ComplianceRegion.NewZealand ? 19 : 0);

                if (value.Length > intLength)
                {
                    e.Result.Code = ValidationCodes.IMP_ACCOUNT_LEN;
                    value = value.Remove(intLength);
                }

                var pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", Region == ComplianceRegion.Australia ? @"^[0-9]{1,9}$" : "");

                if(Region == ComplianceRegion.NewZealand)
                {
                    // This New Zealand layout overrides any Pattern parameter. For example,
                    // 12-3456-7890123-00 (2, 4, 7 and 2 digits) matches, while the same digits
                    // without dashes do not.
                    pattern = @"^\d{2}-\d{4}-\d{7}-\d{2,3}$";
                }

                if (!Regex.IsMatch(value, pattern))
                {
                    value = "";
                    e.Results.Add(new ValidationResult(ValidationCodes.IMP_ACCNBR_VAL));
                }
                // The outcome reads e.Results rather than e.Result, so the pattern failure added
                // to that list makes the rule fail.
                return e.Results.Any(x => x.Code != ValidationCodes.NONE) ? false : true;
            }
            return true;
        }

        /// <summary>
        /// Account name length limit: 32 for Australia and 20 for New Zealand unless Length is set,
        /// and 0 elsewhere; over-long text is cut. The text is upper-cased before matching, so
        /// lowercase input passes a pattern of capitals, digits, -, /, &amp;, *, . and whitespace.
        /// A mismatch clears both the value and the row's account name field and adds a result. The
        /// outcome then depends on all collected result codes.
        /// </summary>
        private bool ValidateAccountName(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value))
            {
                int intLength = e.Rule.Parameters.GetFirstValueByName("Length", Region == ComplianceRegion.Australia ? 32 : Region == ComplianceRegion.NewZealand ? 20 : 0);

                if (value.Length > intLength)
                {
                    e.Result.Code = ValidationCodes.IMP_ACCOUNTNAME_LEN;
                    value = value.Remove(intLength);
                }
                value = value.ToUpper();
                var pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", @"^([A-Z0-9-/&*.\s]*)$");

                if (!Regex.IsMatch(value, pattern))
                {
                    value = "";
                    SetRecordValue(PROPERTY_ACCT_NAME, "");
                    e.Results.Add(new ValidationResult(ValidationCodes.IMP_ACCNAME_VAL));
                }
                return e.Results.Any(x => x.Code != ValidationCodes.NONE) ? false : true;
            }
            return true;
        }

        /// <summary>
        /// ABN must be exactly 11 digits by default; anything else is cleared with IMP_ABNNBR_VAL.
        /// Blank input, and every non-Australian region, passes.
        /// </summary>
        private bool ValidateABN(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value) && Region == ComplianceRegion.Australia)
            {
                var pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", @"^[0-9]{11}$");
                if (!Regex.IsMatch(value, pattern))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_ABNNBR_VAL;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ABN branch must be 1 to 11 digits by default; anything else is cleared with
        /// IMP_ABNBRANCHNBR_VAL.
        /// </summary>
        private bool ValidateABNBranch(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value) && Region == ComplianceRegion.Australia)
            {
                var pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", @"^[0-9]{1,11}$");
                if (!Regex.IsMatch(value, pattern))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_ABNBRANCHNBR_VAL;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// New Zealand bank and branch: two digits then four, with an optional hyphen, normalized
        /// to the hyphenated form, so 123456 becomes 12-3456. Like ValidateBankNumber, a custom
        /// pattern must define the p1 and p2 groups.
        /// </summary>
        private bool ValidateBankAndBranch(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value) && Region == ComplianceRegion.NewZealand)
            {
                string pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", @"^(?<p1>[0-9]{2})-?(?<p2>[0-9]{4})$");
                var m = Regex.Match(value, pattern);
                if (!m.Success)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_BANK_BRANCH_NUMBER;
                    return false;
                }

                value = String.Format("{0}-{1}", m.Groups["p1"].Value, m.Groups["p2"].Value);
            }
            return true;
        }

        /// <summary>
        /// Cached per instance after the first lookup; null means the preference has not been read
        /// yet.
        /// </summary>
        private Boolean? _useAlphaAccountidentifier;

        /// <summary>
        /// Reads the UseAlphaAccountIdentifier preference once and reuses it. On later calls the
        /// company file passed in is not consulted again.
        /// </summary>
        private Boolean UseAlphaAccountidentifier(ICompanyFile cf)
        {
            if (!_useAlphaAccountidentifier.HasValue)
            {
                var preferencesService = cf.Application.CreateService<ICompanyPreferencesService>(cf);
                _useAlphaAccountidentifier = ((IIntCompanyPreferences)preferencesService.GetPreferences()).UseAlphaAccountIdentifier;
            }
            return _useAlphaAccountidentifier.Value;
        }

        private IAccountService _acctService;
        /// <summary>
        /// Created on first use and reused for every later account lookup made by this instance.
        /// </summary>
        protected IAccountService AccountService
        {
            get { return _acctService ?? (_acctService = _companyFile.Application.CreateService<IAccountService>(_companyFile)); }
        }

        /// <summary>
        /// Income account. When the company does not use alpha identifiers, hyphens are removed,
        /// the text is cut to five characters and formatted by AccountUtility, so 1-2345 becomes
        /// 12345 before formatting. A null result clears the value. The identifier must then
        /// resolve through AccountService, and the stored value becomes the account id. Blank input
        /// passes.
        /// </summary>
        private Boolean ValidateIncomeAccount(ref string value, ImportRuleArgs e)
        {
            var accountNumber = value;

            if (!String.IsNullOrEmpty(accountNumber))
            {
                if (!UseAlphaAccountidentifier(e.CompanyFile))
                {
                    accountNumber = accountNumber.Replace("-", "");
                    if (accountNumber.Length > 5)
                        accountNumber = accountNumber.Remove(5);
                    accountNumber = VALNEVIK.Huxley.Utilities.ARLive.Account.AccountUtility.GetFormattedAccountNumber(accountNumber);
                    if (accountNumber == null)
                    {
                        value = "";
                        e.Result.Code = ValidationCodes.IMP_INCACCT_NBR_VAL;
                        return false;
                    }
                }

                // Reached with the raw text in alpha mode, and with the formatted number
                // otherwise.
                var record = AccountService.GetAccountByIdentifier(accountNumber);

                if (record == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_INCACCT_NBR_VAL_NOEXISIT;
                    return false;
                }
                value = record.Id.ToString();
            }
            return true;
        }

        /// <summary>
        /// Sales comment. An over-long value fails StringMaxLength and is cleared with
        /// IMP_COMMENT_NOEXISIT. The length is checked before trimming. The trimmed text must equal
        /// a stored comment's Description, and the first match's id replaces the value. A missing
        /// comment clears the value with the same code.
        /// </summary>
        private bool ValidateSalesComment(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value))
            {
                if (!CommonImportRules.StringMaxLength(ref value, e))
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_COMMENT_NOEXISIT;
                    return false;
                }

                var commentService = _companyFile.Application.CreateService<ICommentService>(_companyFile);
                var descriptionEntered = value.Trim();
                var comment = commentService.GetAllItems().FirstOrDefault(x => x.Description == descriptionEntered);
                if (comment == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_COMMENT_NOEXISIT;
                    return false;
                }
                value = comment.Id.ToString();
            }
            return true;
        }

        /// <summary>
        /// Shipping method. The trimmed text must equal a stored method's Description, and the
        /// first match's id is stored. Otherwise the value is cleared and the rule fails. Blank
        /// input passes.
        /// </summary>
        private bool ValidateShipingMethod(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value))
            {
                var shippingMethodService = _companyFile.Application.CreateService<IShippingMethodService>(_companyFile);
                var descriptionEntered = value.Trim();
                var method = shippingMethodService.GetAllItems().FirstOrDefault(x => x.Description == descriptionEntered);
                if (method == null)
                {
                    value = "";
                    e.Result.Code = ValidationCodes.IMP_SHIPPING_NOEXIST;
                    return false;
                }
                value = method.Id.ToString();
            }
            return true;
        }

        /// <summary>
        /// Invoice delivery. Blank input becomes the Print action and passes. Text that
        /// ToDeliveryType cannot map also becomes Print, but fails with IMP_INVOICE_DELIVETY. A
        /// mapped value is stored as its integer.
        /// </summary>
        private bool ValidateInvoiceDelivery(ref string value, ImportRuleArgs e)
        {
            if (!String.IsNullOrEmpty(value))
            {
                var deliveryType = value.ToDeliveryType();
                if (deliveryType == null)
                {
                    value = ((int)DocumentAction.Print).ToString();
                    e.Result.Code = ValidationCodes.IMP_INVOICE_DELIVETY;
                    return false;
                }
                value = ((int)(deliveryType)).ToString();
            }
            else
            {
                value = ((int)DocumentAction.Print).ToString();
            }
            return true;

        }

        #endregion Private Helper Methods
    }
}
