// Stand-in for the product's API model (VALNEVIK.Huxley.API): validation codes and the product's exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API
{
    public enum ValidationCodes
    {
        None,
        HuxleyImportOutOfBoundException,
        PaymentMethodRequired,
        TaxCodeInvalid,
        TotalsDoNotAdd,
        Unknown,
        UseInvalidJob,
        UseInvalidSupplierCurrency,
        AccountIdIsNull,
        AllocationMemoLongerThanMaxLength,
        CategoryNotFoundAndMissingInImport,
        CategoryNotFoundInCompanyFile,
        CategoryNotFoundInImport,
        CategoryTrackingNotEnabledInImport,
        DateCannotBeBeforeConvertDate,
        DateStringCannotConvert,
        EventIdIsNotAlphaNumeric,
        EventIdLongerThan13Characters,
        IgnoredInvalidLocationName,
        InvalidLocationId,
        InventoryAdjustmentScenario17,
        InventoryAdjustmentScenario21,
        InventoryAdjustmentScenario22,
        InventoryAdjustmentScenario23,
        InventoryAdjustmentScenario24,
        InventoryAdjustmentScenario25,
        InventoryAdjustmentScenario26,
        InventoryAdjustmentScenario27,
        InventoryAdjustmentScenario28,
        InventoryAdjustmentScenario29,
        InventoryAdjustmentScenarioOK,
        ItemNumberIsNull,
        ItemNumberNotFound,
        JobIsHeader,
        JobNumberNotFound,
        LocationIDIsNull,
        MemoLongerThan255Characters,
        NegativeQuantityOnHand,
        NegativeValueOnHand,
        NoMatchDateInUnlockedPeriod,
        WarnTransactionNoJobAssigned,
        ZeroedQuantityOnHand,
        ItemAccountHeaderAssetOrIncomeAccount,
        ItemAccountNotFound,
        ItemBuyTaxCodeIdInvalid,
        ItemBuyingPartyDataInvalid,
        ItemBuyingUnitOfMeasureStringMaxLength,
        ItemCalcSalesTaxOnInvalidValue,
        ItemCalcSalesTaxOnIsBlank,
        ItemCalcSalesTaxOnIsIgnored,
        ItemCannotBlank,
        ItemCodeInUse,
        ItemCustomFieldValue1StringMaxLength,
        ItemDefaultReorderQuantityDouble,
        ItemDefaultSellLocationIdStringMaxLength,
        ItemInvalidAmount,
        ItemInvalidAssetAccount,
        ItemInvalidCalcSalesTaxOn,
        ItemInvalidCostOfSalesAccount,
        ItemInvalidCustomListValue,
        ItemInvalidIncomeAccount,
        ItemInvalidPriceLevelBreakToBeCleared,
        ItemInventoriedAssetAccountEmpty,
        ItemIsInactiveStringMaxLength,
        ItemItemDescriptionTooLong,
        ItemItemNameTooLong,
        ItemItemNumberRequired,
        ItemItemNumberTooLong,
        ItemLocationInvalid,
        ItemNumberItemBuyingUnitChangeInvalid,
        ItemNumberItemBuyingUnitInvalidValue,
        ItemNumberItemSellingUnitChangeInvalid,
        ItemNumberItemSellingUnitInvalidValue,
        ItemNumberItemsPerBuyingUnitIgnored,
        ItemNumberItemsPerSellingUnitIgnored,
        ItemObjectReplaceNullOrEmpty,
        ItemPartyRelatedDataIgnored,
        ItemPriceMatrixBaseSellPriceMismatch,
        ItemPurchasedCostOfSaleAccountEmpty,
        ItemQuantityBreak2Invalid,
        ItemQuantityBreak3Invalid,
        ItemQuantityBreak4Invalid,
        ItemQuantityBreak5Invalid,
        ItemQuantityBreakDouble,
        ItemQuantityBreakInvalid0,
        ItemRestockingAlertLevelDouble,
        ItemSellTaxCodeIdInvalid,
        ItemSellingPartyDataInvalid,
        ItemSellingUnitOfMeasureStringMaxLength,
        ItemSoldCostOfSaleAccountEmpty,
        ItemSoldIncomeAccountEmpty,
        ItemStandardCostInvalidValue,
        ItemSupplierIDTooLong,
        ItemSupplierInvalid,
        ItemSupplierItemNumberTooLong,
        ItemUnsellableLocationInvalid,
        AccountIdNonChargable,
        AccountNotFound,
        ActivityChargable,
        ActivityDefaultAccount,
        ActivityDuplicateIdentifier,
        ActivityIdentifierExceedLength,
        ActivityInactive,
        ActivityNameExceedLength,
        ActivityNonChargable,
        ActivityNonHourly,
        ActivityRateIgnored,
        ActivityRateIncorrectValue,
        CodeIsPrefixedShorterString,
        DefaultingActivityUnitMeasure,
        DescriptionTruncating,
        EnterDefaultActivityName,
        InvalidAccount,
        NonHourlyTransferAccount,
        NotActivityRate,
        RateProcessedAsNonChargable,
        TaxCodeisMandatory,
        UnitMeasureExceedLength,
        ValueMustBeEntered,
        WrongActivityRateFormat,
        AccountNotNew,
        AccountNumberIsNotNumeric,
        AccountNumberIsTooLong,
        DefaultForRestricedImportField,
        ImportHeaderAccount,
        ImportedCodeDoesNotExist,
        ImportedRecordAlreadyExists,
        InvalidAccountNumber,
        ItemNotFound,
        MissingMandatoryField,
        NoAccountNumberEntered,
        OperationFailed,
        IMP_SupportFileTypes,
        InvalidFileSelected,
        ImportRecordAccountAccountantLinkCodeCantBeSpecifiedDuringImporting,
        ImportRecordAccountBankAccountNameInvalid,
        ImportRecordAccountBankAccountNameTooLong,
        ImportRecordAccountBankAccountNumberInvalid,
        ImportRecordAccountBankAccountNumberTooLong,
        ImportRecordAccountBankTypeLinkedToBankRegister,
        ImportRecordAccountBankingBankCodeInvalid,
        ImportRecordAccountBankingBankCodeTooLong,
        ImportRecordAccountBankingBankNumberInvalid,
        ImportRecordAccountBankingCompanyTradingNameInvalid,
        ImportRecordAccountBankingCompanyTradingNameTooLong,
        ImportRecordAccountBankingCreateBankFileNotSpecified,
        ImportRecordAccountBankingDirectEntryUserIDInvalid,
        ImportRecordAccountBankingDirectEntryUserIDTooLong,
        ImportRecordAccountBankingInvalidForeignCharacter,
        ImportRecordAccountBankingMissingValue,
        ImportRecordAccountClassificationIndicatorExpenseAccount,
        ImportRecordAccountClassificationIndicatorMissingExcluded,
        ImportRecordAccountClassificationIndicatorNotPermittedIfBalanceSheetAccount,
        ImportRecordAccountClassificationIndicatorNotPermittedIfHeader,
        ImportRecordAccountClassificationIndicatorRevenueAccount,
        ImportRecordAccountDescriptionTooLong,
        ImportRecordAccountHeaderBankRegisterUseNotPermitted,
        ImportRecordAccountHeaderBudgetAmountNotPermitted,
        ImportRecordAccountHeaderLevelNotPermitted,
        ImportRecordAccountHeaderLinkedTransactionNotPermitted,
        ImportRecordAccountHeaderWithNonZeroBalanceNotPermitted,
        ImportRecordAccountHeaderWithNonZeroBudgetNoTPermitted,
        ImportRecordAccountIdentifierMissing,
        ImportRecordAccountLinkCodeTooLong,
        ImportRecordAccountNameMissing,
        ImportRecordAccountNameTooLong,
        ImportRecordAccountNotPermittedSubtotalIfDetail,
        ImportRecordAccountNumberExceedsFormatLength,
        ImportRecordAccountNumberInvalidPrefix,
        ImportRecordAccountNumberNotValid,
        ImportRecordAccountNumberTooLong,
        ImportRecordAccountNumberUnexpectedPrefix,
        ImportRecordAccountOpeningBalanceForCurrentEarningsAccountNotPermitted,
        ImportRecordAccountParentAccountCircular,
        ImportRecordAccountTaxCodeInvalid,
        ImportRecordAccountTaxCodeNotPermittedIfHeader,
        ImportRecordAccountTaxCodeTooLong,
        ImportRecordAccountTypeIncorrect,
        ImportRecordAccountTypeRequired,
        ImportRecordAccountTypeTooLong,
        ImportRecordAccountTypeValueDefaulted,
        ImportRecordAccountTypeValueToBank,
        ImportRecordAccountTypeValueToCreditCard,
        ImportRecordCurrencyTooLong,
        ImportRecordHeaderOpeningBalanceIgnoredNoData,
        ImportRecordLastChequeNumberNotValid,
        ImportRecordLastChequeNumberOnlyApplicableToBankType,
        ImportRecordLastChequeNumberTooLong,
        ImportRecordOpeningBalanceNotValid,
        ValidateImportRecordContainsErrors,
        ValidateImportRecordHeaderLevelEntityCanNotBeModified,
        Core_CanNotUseAlreadyExists,
        Core_ImportExportInvalidAccount,
        ADuplicateValueExistingInvoiceNumber,
        ADuplicateValueFoundForInvoiceNumber,
        AValueCustomerPOnumberFoundForCustomer,
        AValueFoundForCustomerPOnumberFoundIfWarningIsActive,
        AccountDoesNotExist,
        AccountNameMoreThan32Characters,
        AccountNameOnlyAllowsSwiftCodes,
        AccountNumberMoreThan9Characters,
        AccountNumberMustOnlyBeNumeric,
        AddressMoreThan255Characters,
        AllowNegativeInventory,
        AmountPaidMustBeBetweenMinus9999999999999AndPlus9999999999999,
        AuthorisationCodeMoreThan50Characters,
        BsbMustBeInTheSixDigitNumberFormat,
        CardNumberMoreThan4Characters,
        ChequeNumberMoreThan25Characters,
        ContributionCodeCannotBeNullOrEmpty,
        CustomerContributionDoesNotExist,
        CustomerPoNoMoreThan20Characters,
        DateBeforeLockPeriodDate,
        DateInvalid,
        DateOlderThanStartDate,
        DetailDateInvalid,
        DuplicateCustomerImported,
        GenericValidationError,
        GstAmountNotAllowedIfNoGtsTaxCodesInFile,
        ImportAmountMustBeBetweenMinus9999999999999AndPlus9999999999999,
        ImportAmountPaidCannotBeLessThan0,
        ImportBalanceDueDeaysMustBetween0And999Or1And31,
        ImportCategoriesAreOff,
        ImportCategoryCannotBeEmpty,
        ImportCategoryCouldNotBeFound,
        ImportCategoryDoesNotExist,
        ImportCategoryHasMoreThanOneItems,
        ImportCommentReceivedMoreThan2000Characters,
        ImportDescReceivedMoreThan1000Characters,
        ImportDiscountDaysMustBeBetween0And999Or1And31,
        ImportFreightAmountMustBeBetweenMinus9999999999999AndPlus9999999999999,
        ImportFreightRevenueAccountNotFound,
        ImportFreightTaxCodeHasNoGstAndGstAmountNotEmpty,
        ImportFreightTaxCodeHasNoLctAndLctAmountNotEmpty,
        ImportFreightTaxCodeHasNoNonGstAndNonGstAmountNotEmpty,
        ImportGLAccountDoesNotExist,
        ImportGLAcctCannotBeEmpty,
        ImportJobCannotBeEmpty,
        ImportJrnlMemoMoreThan255Characters,
        ImportMonthlyChargesMustBeBetween0And99P99,
        ImportNoPaymentForCreditMemo,
        ImportPaymentOfAQuoteNotAllowed,
        ImportPaymentTermMustBeBetween0And5,
        ImportReferralSourceDoesNotExist,
        ImportReferralSourceMoreThan20Characters,
        ImportSaleLineUnitPriceInvalid,
        ImportSaleLocationInvalidLocKey,
        ImportSaleLocationItemNotInv,
        ImportSaleLocationNotExist,
        ImportSaleLocationNotSpecify,
        ImportSaleLocationQuotation,
        ImportSaleNegLineQty,
        ImportSaleNoNegLineQty,
        ImportSalesManDoesNotExist,
        ImportSalespersonCardIDMoreThan20Characters,
        ImportSeveralFreightTaxToLctCodeNotAllowed,
        ImportShipTaxCodeCannotBeEmpty,
        ImportShipTaxCodeDoesNotMatchAnyExistingTaxCode,
        ImportShipTaxCodeInvalid,
        ImportShippingCodeDoesNotExist,
        ImportShippingCodeMoreThan20Characters,
        ImportShippingDateInvalid,
        ImportTaxCodeCannotBeEmpty,
        ImportValueMustBeBetween0And99P99,
        ImportValueMustBeOneOfPEBA,
        InsufficientInventoryQuantity,
        InvalidTaxCodeForFreightAmountInTotal,
        InvalidTimeBillingUnitCount,
        InvalidTimebillingAmount,
        InvoicesNoMoreThan13Characters,
        JobDoesNotExist,
        LctAmountNotAllowedIfNoLctTaxCodesInFile,
        MandatoryPropertyNotMapped,
        NameCannotBeNullOrEmpty,
        NameOnCardMoreThan50Characters,
        NonGstAmountNotAllowedIfNoNonGstTaxCodesInFile,
        OverMaximumLength,
        PaymentMethodDoesNotExist,
        PaymentMethodMoreThan20Characters,
        PriceIsNotNumeric,
        RecordIDCannotBeNullOrEmpty,
        SaleItemLineDiscountIsInvalid,
        SaleItemLineTotalInvalid,
        SaleItemNumberNotExist,
        SaleItemNumberNotSet,
        SaleItemNumberTooLong,
        TheTaxAmountMustBeBetweenMinus9999999999999AndPlus9999999999999,
        TimeBillingActivityUnitAmountIsInvalid,
        TimeBillingBothActivityAndItemNumberAreEmpty,
        TimeBillingInsufficientStock,
        TimeBillingInvalidCharactersInActivityOrItemNumber,
        TimeBillingItemIsNotSold,
        TimeBillingItemLocationAssigningError,
        TimeBillingItemLocationInQuote,
        TimeBillingItemLocationLengthError,
        TimeBillingItemLocationNotSpecified,
        TimeBillingItemUnitAmountIsInvalid,
        TimeBillingNoItemsInStock,
        TimeBillingSpecifiedDetailDoesNotExist,
        TimeBillingTemplateIsNotIncludeItems,
        ValueNotExists,
        AllCategoriesMustBeEqual,
        BothDebitAndCreditNotBlankJournal,
        CommonImportRule_DateEraStartDate,
        CommonImportRule_DateInvalid,
        CommonImportRule_IgnoreRecord,
        CommonImportRule_ItemNotFoundByIdentifier,
        CommonImportRule_LockPeriodDate,
        CommonImportRule_MandatoryPropertyNotSet,
        CommonImportRule_StringLengthLong,
        CurrencyCodeForLineCannotDifferFromCurrencyCodeInFirstLine,
        CurrencyFormatCodeInTheFileWasNotFoundInTheFormatList,
        CurrencyValueMustBeBlankOrAValidISO42175,
        DateOccurredBeforeConvertDate,
        DateOccurredBeforeLockPeriodDate,
        ExchangeRatesForLineCannotDifferFromExchangeRateInFirstLine,
        GeneralAccountingEvent_AccountNumberCantAddToHeaderAccount,
        GeneralAccountingEvent_AccountNumberIsMissing,
        GeneralAccountingEvent_AccountNumberIsNull,
        GeneralAccountingEvent_CanNotAddHeaderJobIdWarning,
        GeneralAccountingEvent_CanNotAddToControlAccount,
        GeneralAccountingEvent_CategoryIsInvalid,
        GeneralAccountingEvent_CategoryIsMissing,
        GeneralAccountingEvent_CategoryIsNotSelected,
        GeneralAccountingEvent_CategoryMixmatch,
        GeneralAccountingEvent_CurrencyEmpty,
        GeneralAccountingEvent_CurrencyInvalid,
        GeneralAccountingEvent_CurrencyMixmatch,
        GeneralAccountingEvent_CurrencyTooLong,
        GeneralAccountingEvent_DebitAndCreditNotZeroAmount,
        GeneralAccountingEvent_DebitIsNotEqualToCredit,
        GeneralAccountingEvent_ExchangeRateInvalidValue,
        GeneralAccountingEvent_ExchangeRateNotEmptyNoCurrencyId,
        GeneralAccountingEvent_ExchangeRateTooLong,
        GeneralAccountingEvent_InCreditAmountInvalid,
        GeneralAccountingEvent_InDebitAmountInvalid,
        GeneralAccountingEvent_InvalidAccount,
        GeneralAccountingEvent_InvalidCurrencyId,
        GeneralAccountingEvent_JournalMemoLength,
        GeneralAccountingEvent_TrackingIsMandory,
        GeneralAccountingEvent_TrackingIsOff,
        GeneralJournal_CreditDebitMismatch,
        GeneralJournal_Line_CreditAmount,
        GeneralJournal_Line_DebitAmount,
        ImportDutyAmountNotValidJournal,
        ImportMismatchBASReportTypeWithTaxCode,
        InConsideratedAmountDoesNotMatchJournal,
        InputTaxedOrInput70NotApplicableJournalBasSales,
        InvalidAmountForCreditColumnJournal,
        InvalidAmountForDebitColumnJournal,
        InvalidBasReportType,
        InvalidCategoryId,
        InvalidCategoryUsageNotSet,
        InvalidDateOccurred,
        InvalidDecimal,
        InvalidImportDutyCodeId,
        InvalidJob,
        InvalidLCTCodeId,
        InvalidLineTotalAmountForCreditField,
        InvalidLineTotalAmountForDebitField,
        InvalidNonGSTTaxCodeId,
        InvalidShortCategory,
        InvalidTaxCodeId,
        InvalidTaxCodeIdCharacters,
        Job_NotFound,
        LineTotalAmountsNotBalanced,
        MissingAccountNumber,
        MissingTransactionAccountNumber,
        MultipleCurrencyIsConfiguredOffThisFieldShouldBeBlank,
        NonGstTaxCodeApplicableForNonGstAmount,
        RequireCategoryError,
        StringMaxLength,
        TaxCodeIdTooLong,
        ValueMustBeAPositiveNumberUpTo6DecimalPlaces,
        ValueMustBeNumeric,
        Huxley_TaxCodeImportCodeTooLong,
        Huxley_TaxCodeImportCodeTypeNotAllowedLinkedToSoldItem,
        Huxley_TaxCodeImportCodeTypeNotAllowedSystemTaxCode,
        Huxley_TaxCodeImportCodeTypeNotAllowedUsedOnTransactions,
        Huxley_TaxCodeImportCollectedAccountNotAllowed,
        Huxley_TaxCodeImportConsolidatedCodeTooLong,
        Huxley_TaxCodeImportConsolidatedContainsDuplicateChild,
        Huxley_TaxCodeImportConsolidatedContainsNoChildren,
        Huxley_TaxCodeImportConsolidatedDescriptionTooLong,
        Huxley_TaxCodeImportConsolidatedEmptyCode,
        Huxley_TaxCodeImportDescriptionTooLong,
        Huxley_TaxCodeImportEmptyCode,
        Huxley_TaxCodeImportEmptyRate,
        Huxley_TaxCodeImportGLAccountCOTRequired,
        Huxley_TaxCodeImportGLAccountPOTInvalid,
        Huxley_TaxCodeImportGLAccountRequired,
        Huxley_TaxCodeImportGLCodeCOTRequired,
        Huxley_TaxCodeImportGLCodePOTInvalid,
        Huxley_TaxCodeImportGLCodeRequired,
        Huxley_TaxCodeImportIncludeInGstReturnNotAllowed,
        Huxley_TaxCodeImportIncludeInGstReturnRequired,
        Huxley_TaxCodeImportInvalidChildentCodeNotSet,
        Huxley_TaxCodeImportInvalidCodeTypeNotSet,
        Huxley_TaxCodeImportInvalidCustomerCardNotAllowed,
        Huxley_TaxCodeImportInvalidCustomerCardNotSet,
        Huxley_TaxCodeImportInvalidGLAccountCOTNotSet,
        Huxley_TaxCodeImportInvalidGLAccountDutyNotSet,
        Huxley_TaxCodeImportInvalidGLAccountPOTNotSet,
        Huxley_TaxCodeImportInvalidGLCodeCOTNotSet,
        Huxley_TaxCodeImportInvalidRateDefaultSet,
        Huxley_TaxCodeImportInvalidRateNotSet,
        Huxley_TaxCodeImportManuallyRecalculateTaxAmount,
        Huxley_TaxCodeImportMissingCodeType,
        Huxley_TaxCodeImportNestedConsolidatedTaxCodes,
        Huxley_TaxCodeImportPaidAccountNotAllowed,
        Huxley_TaxCodeImportRateNotAllowedSystemTaxCode,
        Huxley_TaxCodeImportThresholdDecimal,
        Huxley_TaxCodeImportThresholdNotAllowed,
        Huxley_TaxCodeImportUidCustomerCardTooLong,
        InvalidValue,
        AccountMissing,
        AccountInvalidFormat,
        CurrencyGainLossAccountHasBalance,
        CompanyHasForeignCurrencyAccounts,
        CompanyHasForeignCurrencyCards,
        CompanyHasForeignCurrencyJournals,
        ArgumentNull,
        AmountMustPositive,
        Field_11_Max_Length_Constraint,
        Value_10_Max_Length_Constraint,
        Field_20_requires_value,
        Subscriber_Name_requires_value,
        ValueLengthMismatchGreaterThan,
        BetweenFormatRequiredValueMustBeBetween,
        BetweenFormatRequiredValueMustBeBetweenException,
        TransactionCountMustBeLessThanException,
        StringNullOrEmptyException,
        PayeeNameNullOrEmptyException,
        _4464_Amount_must_be_a_whole_number_of_cents_between_0_00_and,
        Decimal15Point2FirstInvalid,
        Input0Greater999999999999999,
        AccountIsMandatory,
        AccountNumberTooLongForABA,
        BankAccountMandatoryOnSupplierWithDirectEntry,
        BankDetailsPanelMandatoryWithDirectEntry,
        BankDetailsRequiredForPayments,
        BankFileCreationNotEnabled,
        BankingDetailsIncompleteForPayments,
        BankingDetailsIncompleteOnEmployeePayment,
        LinkedEventIdMandatoryWhenIsLinked,
        MissingBankingDetailsOnPayee,
        NoBankPaymentLinesAdded,
        OnlyElectronicLinesSupportedOnPaymentTask,
        OriginalEventHasAlreadyBeenProcessed,
        PayeeCardIdMandatory,
        PayeeCardTypeNotSupported,
        PaymentEffectiveDateCantBeFuture,
        PaymentEffectiveDateCantBePast,
        PaymentOutsideTransmissionDate,
        SupplierAbnRequiredForValnevikPayRaidius,
        ValidLinkedCashPaymentEventIdMandatoryWhenIsLinked,
        ZeroPaymentAmountPayments,
        CodeNotFoundInFileSetup,
        DateEarlierThanCFDate,
        EmptyValueNotAllowed,
        EmptyValueReplaced,
        ImportRecordSkipped,
        IntImportConditionalFieldRequired,
        IntImportMissingMandatoryField,
        IntImportMultiCurrencyDisabled,
        InvalidDataType,
        InvalidVALNEVIKTaxCodeCharacteristics,
        InvalidVALNEVIKTaxCodeInvalidForPurchase,
        InvalidVALNEVIKTaxCodeInvalidForSales,
        InvalidVALNEVIKTaxCodeInvalidType,
        InvalidVALNEVIKTaxCodeNotExist,
        InvalidVALNEVIKTaxCodeTooLong,
        InvalidValueRemoved,
        NonEmptyValueNotAllowed,
        RegularExpressionReplaced,
        StringMaxLengthTruncate,
        UnhandledImportException,
        UnsupportedTaxCodeTypeImport,
        NoMatchingTableDataForPayrunPaymentDate,
        NoAppliedTableDataForPayrunPaymentDate,
        PayrollTaxTableNot5Years,
        PayrollTaxTableNot5YearsForReferenceData,
        ImportJobCanNotChangePercentForHeader,
        ImportJobChildParentLoop,
        ImportJobContactSizeExceeded,
        ImportJobConvertToDetailDueToExistingActivities,
        ImportJobConvertToDetailDueToExistingStartingBalance,
        ImportJobConvertToDetailDueToExistingTransaction,
        ImportJobConvertToHeaderDueToChildJobs,
        ImportJobDescriptionSizeExceeded,
        ImportJobFinishDateNotDateFormat,
        ImportJobHeaderCannotBeInactive,
        ImportJobHeaderCannotBeReimbursable,
        ImportJobHeaderCannotHaveCustomerLinked,
        ImportJobHeaderError,
        ImportJobHeaderNotFilled,
        ImportJobHeaderReplace,
        ImportJobLinkCustomerNotFound,
        ImportJobManagerSizeExceeded,
        ImportJobNameNotFilled,
        ImportJobNameSizeExceeded,
        ImportJobNumberNotFilled,
        ImportJobNumberSizeExceeded,
        ImportJobParentIdSizeExceeded,
        ImportJobPercentageAbove100,
        ImportJobPercentageAbove100Replaced,
        ImportJobPercentageNotFilled,
        ImportJobPercentageNotValue,
        ImportJobPercentageReplaced,
        ImportJobStartDateNotDateFormat,
        ImportCustomListValueAssignedToCard,
        ImportCustomListValueAssignedToItem,
        ImportCustomListValueMaxLength,
        ImportCustomListValueUpdateNameMaxLength,
        ImportDuplicateCustomListValueUpdateNameBlank,
        InsertUpdateCustomListValueDuplicateIdentifier,
        InsertUpdateCustomListValueInvalidText,
        InsertUpdateCustomListValueNumberBlank,
        InsertUpdateCustomListValueNumberInvalid,
        InsertUpdateCustomListValueTypeBlank,
        InsertUpdateCustomListValueTypeNotFound,
        Success,
        BusinessNumberIsRequired,
        BASLinkNoActivity,
        BASLinkDatesOutOfRange,
        StringExceedsMaximumCharacterCount,
        EmployeeSelfOnboardingUserIdRequired,
        EmployeeSelfOnboardingUserTokenRequired,
        EmployeeSelfOnboardingFirstNameRequired,
        EmployeeSelfOnboardingLastNameRequired,
        EmployeeSelfOnboardingFirstNameMaxLength,
        EmployeeSelfOnboardingLastNameMaxLength,
        EmployeeSelfOnboardingFirstNameFormatInvalid,
        EmployeeSelfOnboardingLastNameFormatInvalid,
        EmployeeSelfOnboardingEmailAddressNull,
        EmployeeSelfOnboardingEmailAddressFormatInvalid,
        EmployeeSelfOnboardingEmailAddressMaxLength,
        EmployeeSelfOnboardingMobilePhoneFormatInvalid,
        UpdatedToLatestExchangeRate,
        CannotUnlinkDeletedDoc,
        GlobalTransactionAmendmentWarning,
        ItemStockStatusNoLongerAvailable,
        ItemStockStatusNowDiscontinued,
        PurchaseInvoiceForeignCurrencyWarning,
        AccountForeignCurrencyMismatchWarning,
        PAYROLL_PROCESS_NO_CURRENT_EMPLOYEES,
        PAY_RUN_DOES_NOT_EXIST,
        PAYROLL_CHANGE_FILTERS_TO_BE_ABLE_TO_SEE_EMPLOYEE_PAYMENT_SUMMARY,
        RuleDocumentHasMandatoryLineLevelTagWithoutTags,
        ItemBlank,
        ScheduleNameAlreadyExists,
        ScheduleNameMustBeUnique,
        TransactionDateAfterFinishDate,
        AccountSubTypeRequired,
        AccountTypeRequired,
        NotBarterTax,
        NotCapitalTax,
        SingleEventAmountPositiveRange,
        ValueMustBePositive,
        ValueOutOfRange,
        RestrictedItemUseWarning,
        NoError = None,
        NoErrors = None,
        Ok = None,
        Valid = None,
        DuplicateEventId,
        OnChequeRestrictionConflict,
        CreditCardDebtWillExceedLimit,
        ExpectedDateOfDeliveryInThePast,
        NotEnoughStockForDocument
    }

    public enum ExceptionCodes
    {
        Validation_NoFeatureService,
        OperationFailure,
        BankExportFormatUnidentified,
        Default,
        InvalidParameter,
        ImportExportOptionsInvalidGenericFault,
        PEPSelectedRowsTooLong,
        MissingMandatoryParams,
        BankFile_Import_UnknownFileType,
        BankFile_Import_Reader_Error,
        StatementImport_FormatNotSupportedByRegion,
        InvalidArgument,
        NotFullyInitialised,
        InvalidIdentifier,
        UIDataProviderNotInitialised,
        ArgumentRequired,
        DataImport_InvalidMappingSettings,
        HuxleyImportException,
        HuxleyUnhandledException,
        ImportGeneralRuleCalledWithNullBusinessObject,
        InvalidPropertyOrColumn,
        RuleNotValid,
        Unknown,
        ValidationCannotAddChildContactCardAsExistingAssociatedCompany,
        ValidationInvalidPropertyValue,
        valInvalidParameter,
        BankFeedNoTransactionsToImportFromFile,
        BSB_NO_BANK_ACCOUNT_MATCH,
        Exception,
        CannotExportToBASLink,
        NullArgumentsNotAllowed,
        InvalidUserInputValue,
        None,
        InvalidConfiguration,
        ArgumentUIIncorrectValue,
        PurchaseService_ContainerNotProvided,
        EntityDataInvalid,
        EntityNotFound,
        CannotFullFillRequestOfPurchaseOrder,
        SystemPreferenceNotInitialised,
        UnExpected
    }

    /// <summary>The journal a transaction is recorded in: general, sales, purchases, cash payments, cash receipts, inventory.</summary>
    public enum SourceJournalType
    {
        GJ,
        SJ,
        PJ,
        CP,
        CR,
        IJ
    }

    public delegate void WarningsConfirmationDelegate(WarningsConfirmationEventArgs e);

    /// <summary>The warnings a change raised; the observer says whether to go on.</summary>
    public class WarningsConfirmationEventArgs : EventArgs
    {
        public WarningsConfirmationEventArgs(IEnumerable<IValidationResult> warnings)
        {
            Warnings = warnings;
        }

        public IEnumerable<IValidationResult> Warnings { get; private set; }
        public bool Proceed { get; set; }
    }

    public class HuxleyApplicationException : Exception
    {
        public HuxleyApplicationException(string message) : base(message)
        {
        }

        public HuxleyApplicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public HuxleyApplicationException(global::VALNEVIK.Huxley.API.ExceptionCodes code) : this(code, code.ToString())
        {
        }

        public HuxleyApplicationException(global::VALNEVIK.Huxley.API.ExceptionCodes code, string message) : base(message)
        {
            Code = code;
        }

        public HuxleyApplicationException(global::VALNEVIK.Huxley.API.ExceptionCodes code, string format, params object[] args)
            : this(code, args == null || args.Length == 0 ? format : string.Format(format, args))
        {
        }

        public HuxleyApplicationException(global::VALNEVIK.Huxley.API.ExceptionCodes code, Exception innerException) : base(code.ToString(), innerException)
        {
            Code = code;
        }

        public global::VALNEVIK.Huxley.API.ExceptionCodes Code { get; private set; }

        /// <summary>The code, as the code that catches the exception names it.</summary>
        public global::VALNEVIK.Huxley.API.ExceptionCodes ExceptionCode { get { return Code; } }

        /// <summary>The codes, named through the exception (HuxleyApplicationException.ExceptionCodes.EntityNotFound).</summary>
        public static class ExceptionCodes
        {
            public const global::VALNEVIK.Huxley.API.ExceptionCodes EntityNotFound = global::VALNEVIK.Huxley.API.ExceptionCodes.EntityNotFound;
        }
    }

    public class HuxleyServiceException : HuxleyApplicationException
    {
        public HuxleyServiceException(global::VALNEVIK.Huxley.API.ExceptionCodes code, string message) : base(code, message)
        {
        }

        /// <summary>A service failure about a value (the value is named in the message).</summary>
        public HuxleyServiceException(global::VALNEVIK.Huxley.API.ExceptionCodes code, string message, object value) : base(code, message + ": " + value)
        {
        }

        public HuxleyServiceException(global::VALNEVIK.Huxley.API.ExceptionCodes code, Exception innerException) : base(code, innerException)
        {
        }

        public HuxleyServiceException(ErrorCode exceptionCode, string message) : base(message)
        {
            ExceptionCode = exceptionCode;
        }

        public new ErrorCode ExceptionCode { get; private set; }
    }

    /// <summary>What a service failed on (the payroll tax tables).</summary>
    public enum ErrorCode
    {
        None,
        PayrollTaxTableDeprecated,
        PayrollTaxTableNot5Years,
        PayrollTaxTableNot5YearsForReferenceData
    }

    /// <summary>The record was changed or deleted in the company file since it was read.</summary>
    public class HuxleyDataChangedConflictException : Exception
    {
        public HuxleyDataChangedConflictException() : base("The record has been changed since it was read.")
        {
        }
    }

    public class HuxleyDataException : HuxleyApplicationException
    {
        public HuxleyDataException(global::VALNEVIK.Huxley.API.ExceptionCodes code) : base(code, code.ToString())
        {
        }

        public HuxleyDataException(global::VALNEVIK.Huxley.API.ExceptionCodes code, string message) : base(code, message)
        {
        }
    }

    /// <summary>What the online payment (PurplePay) batch request answered.</summary>
    public class PurplePayResponse
    {
        public PurplePayResponse(HttpStatusCode statusCode, string updateableResourceId, string companyName, string region, string deviceToken, string batchUrl)
        {
            StatusCode = statusCode;
            UpdateableResourceId = updateableResourceId;
            CompanyName = companyName;
            Region = region;
            DeviceToken = deviceToken;
            BatchUrl = batchUrl;
        }

        public HttpStatusCode StatusCode { get; private set; }
        public string UpdateableResourceId { get; private set; }
        public string CompanyName { get; private set; }
        public string Region { get; private set; }
        public string DeviceToken { get; private set; }
        public string BatchUrl { get; private set; }
    }

    public class HuxleyValidationException : Exception
    {
        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults)
            : this(validationResults, "The object is not valid.")
        {
        }

        public HuxleyValidationException(IValidationResult validationResult)
            : this(new[] { validationResult })
        {
        }

        public HuxleyValidationException(IValidationResult validationResult, string message)
            : this(new[] { validationResult }, message)
        {
        }

        /// <summary>A failed check of a value (the value is named in the message).</summary>
        public HuxleyValidationException(IValidationResult validationResult, string message, object value)
            : this(new[] { validationResult }, message + ": " + value)
        {
        }

        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults, string message) : base(message)
        {
            ValidationResults = validationResults.ToList();
        }

        public IEnumerable<IValidationResult> ValidationResults { get; private set; }
    }
}
