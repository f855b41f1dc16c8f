// Stand-in for the product's API model (VALNEVIK.Huxley.API.Core): the core contracts of the company file, its application and its entities.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Core
{
    /// <summary>The limits of a transaction's amounts.</summary>
    public static class TransactionUtilities
    {
        public const decimal MaximumApplicableAmount = 9999999999999m;
    }

    public enum SetType
    {
        Account,
        AccountingProperty,
        Company,
        CompanyPreferences,
        CompanySettings,
        Contact,
        Currency,
        DeductionPayrollCategory,
        DefaultAccountSetting,
        EmployeeCard,
        EntitlementPayrollCategory,
        ExpensePayrollCategory,
        GstTaxCode,
        Item,
        Job,
        MultiCurrency,
        PaymentDetail,
        PaymentMethod,
        SuperannuationDeductionAfterTaxPayrollCategory,
        SuperannuationDeductionBeforeTaxPayrollCategory,
        SuperannuationExpensePayrollCategory,
        TaxCode,
        TaxPayrollCategory,
        Tfn,
        UserPreferences,
        WagesPayrollCategory,
        BankTransaction,
        PrintingChequeOptions,
        YEDEmployeeTaxAmountType,
        YEDEmployeeTaxQualifierType,
        Unknown_JobStatus,
        Countries,
        PaycheckHistoryPayPeriod,
        HuxEntitlementPayrollCategory,
        TerminatingEarningType,
        SuperannuationPayrollCategory,
        PayrollCategoryType,
        PaymentFrequencyType,
        PaymentMethodType,
        LeaveAccrualMethodType,
        AwardClassificationTypeForEmployeePayrunStatus,
        TerminationReasonType,
        SickLeaveAccrualMethod,
        LongServiceLeaveAccrualMethod,
        ReportingState,
        EMP_PAY_FREQUENCY,
        PAYROLL_E_DET_STATUS,
        PAYROLL_E_EMPLOYMENT_BASIS,
        EMP_TYPE,
        EMP_CLASSIFICATION_ID,
        PayrollCategory,
        TaxTable,
        Card,
        AccountGroup,
        PayrollCalendar,
        TaxStatusCode,
        AccountClass,
        AccountCreditCategory,
        AccountEntry,
        Accounts,
        BillableTime,
        BillingRateType,
        CardStates,
        ContactLog,
        CostCentre,
        CustomList,
        EventCategory,
        HuxInvItemTransactionType,
        InventoryAccount,
        InventoryClass,
        ItemAccount,
        ItemGroup,
        JobBalanceOptions,
        JobCode,
        LabourMethod,
        Lists,
        Location,
        MailMergeFileFormat,
        PaySlipLayout,
        PresentationOnly,
        PriceLevel,
        ProfitSplit,
        PurchasesTax,
        ReportableTransactions,
        SalesTax,
        TimeBillingClockStyle,
        Unit,
        TradingCurrency,
        TaxableType,
        Purchasing,
        BankFeeds,
        BankFeedLocation,
        BankFeedJob,
        BankFeedAccount,
        RecurringTransactionSchedule,
        BasTaxable,
        CashReceiptEventMechanism,
        CommentType,
        DefaultAccounts,
        DocumentationDescription,
        EnableReportingBasTaxCodes,
        ExtendedTaxCodeType,
        LinkedDocument,
        NumberOfDaysMonthTermType,
        Payee,
        TaxCodeType,
        AccountList,
        AccountStatement,
        AccountSubCategory,
        Currencies,
        DateFilter,
        RepeatingBillingList,
        ReportingForm,
        Salutations,
        SearchActivePeriodType,
        States,
        TaxCodeList,
        EmployeePayrollDetails,
        IntegrationGLAccounts,
        Reimbursement,
        SalesPersons,
        TradingTerms,
        TermsOfPaymentFrequency,
        PeriodicPaymentCode,
        PublicInvoiceReferenceTypeWithPONumber,
        SettledPurchaseVendors,
        ExpenseAccountsEditable,
        PredefinedMemo,
        FinanceChargeTaxCodes,
        PrintPurchasesContainer,
        All,
        PayMethod,
        RemittanceAdvice,
        Category,
        EFT,
        PayBill,
        SalesPersonsLookup,
        JobsLookup,
        TaxCodeLookup,
        PaymentMethodsLookup,
        FinancialAccountLookup,
        ShipAddressLookup,
        LocationsLookup,
        CashTransferAccountsLookup,
        AccountsWithSubAccountsLookup,
        CategoryLookup,
        ItemsLookup,
        CurrencyExchangeRateLookup,
        TaxRates,
        TaxRecords,
        TaxCodes,
        Terms,
        OrderQuoteTemplate,
        PurchaseOrderReportFormat,
        PrinterTemplate,
        ForeignCurrency,
        ForeignCurrencyPayee,
        DocumentTax,
        EventTypeOfPurchaseOrderMessageSms,
        CalendarEvent,
        Customer,
        Supplier,
        ShippingMethod,
        SalesInvoiceLayoutSalesInvoiceType,
        PURCHASE_TRX,
        S_TERM,
        PURCH_CAT_VAT,
        APPLICATION_SCENARIO,
        SALES_COMPONENT,
        PURCHASE_COMPONENT,
        EmploymentType,
        EmployeePaymentTemplateStates,
        EmployeeStates,
        Address,
        Salutation,
        CardRelationship,
        Jurisdictions,
        ReportableFringeBenefitReasons,
        ProviderRepresentativeTitles,
        ReferralSource,
        RoundingMode,
        RemittanceMethod,
        InvoiceCategory,
        IndividualCategory,
        IncomeAccounts,
        CurrencySymbolPlacement,
        City,
        SuperConsolidationWorkerTypes,
        SuperCalculationBasis,
        SuperEventPayFrequencies,
        SuperannuationFunds,
        Activity,
        JobStat,
        PrintInvoices,
        ChargeType,
        NonCustomerAccountType,
        BankAccount,
        WorkOrderJob,
        FinanceCharge,
        FreightTaxCode,
        CostCenter,
        Project,
        PurchaseOrderTemplate,
        ReceiveItemEvent,
        ReceiveItemEventLine,
        SALES_SO,
        PURCH_PAY,
        TAX_REGIME,
        ABN_STATUS,
        DELIVERY_STATUS,
        AUTHORISATION,
        PREFERENCES,
        FREIGHT_VAT,
        PURCHASE_COM,
        CustomLists1,
        CustomLists2,
        CustomLists3,
        CustomLists4,
        CustomLists5,
        SaleLayoutFlags,
        CardStatus,
        PaymentNumberType,
        ActivityRate,
        CostOfSalesDisplaySetting,
        BankTransactionMatchSetting,
        BankCodingSetting,
        BankCodingType,
        MerchantFeeType,
        InvoiceDelivery,
        SaleContact,
        SupplierContact,
        SalesNonFilterableDetailLookups,
        SalesRegularDetailLookups,
        SalesPrematchedDetailLookups,
        SalesDateDetailLookups,
        SalesDetailAccountLookups,
        SalesHeaderAccountLookups,
        SalesExtendedDetailLookups,
        SalesCustomerHeaderLookups,
        SalesNonFilterableHeaderLookups,
        SalesDateHeaderLookups,
        SalesPartialProgressiveHeaderLookups,
        SalesPrepopulatedHeaderLookups,
        SalesRegularHeaderLookups,
        SalesPrematchedHeaderLookups,
        TimeBillingDurationLookups,
        TimeBillingRateDetailLookups,
        TimeBillingRegularDetailLookups,
        TimeBillingRegularHeaderLookups,
        SalesLocationReferences,
        SalesShippingMethodReferences,
        SalesDeliveryStatusReferences,
        DeliveryStatus,
        ActualTerms,
        ClosingTerms,
        ClosingTermsTypes,
        Shipping,
        TaxInclusiveCode,
        FreightCalculationMethod,
        RateAppliedTo,
        FormOfBusiness,
        AccountCategory,
        Salesperson,
        Comment,
        CompanyAccount
    }

    public interface ICompanyFile
    {
        IApplication Application { get; }
        IUser CurrentUser { get; }
        IConnection Connection { get; }
        ILicence Licence { get; }
        IProductProfile ProductProfile { get; }
        bool IsOnlineFile { get; }
        Guid Id { get; }
        IUnitOfWork GetSummaryDataSession(bool readOnly);
        Diagnostics.IBRVPolicy BRVPolicy { get; }
        ICulture Culture { get; }
        Entities.IAccountingProperties AccountingProperties { get; }
        Entities.ICompany Company { get; }
        Services.Entities.IDefaultAccountSettingsService DefaultAccountSettingsService { get; }
    }

    /// <summary>The culture a company file formats dates and amounts in.</summary>
    public interface ICulture
    {
        System.Globalization.CultureInfo CultureInfo { get; }
    }

    public interface IApplication
    {
        T CreateService<T>(ICompanyFile companyFile);
        T CreateService<T>(ICompanyFile companyFile, VALNEVIK.Huxley.API.AuditHistory.IAuditHistoryNotifier auditHistoryNotifier);
        object CreateService(Type serviceType);
        object CreateService(Type serviceType, ICompanyFile companyFile);
        IConfigurationSettings ConfigurationSettings { get; }
        Version Version { get; }
        DateTime? ClientTime { get; }
    }

    public interface IConfigurationSettings
    {
        bool RunNewStack { get; }
        string ValnevikIdDomain { get; }
        string HuxleyServerValnevikIdClientId { get; }
        string HuxleyServerValnevikIdClientSecret { get; }
        string PurplePayValnevikIdResourceId { get; }
        string PurplePayResourceId { get; }
        string PurplePayApi { get; }
        IIdamConfigurationSettings IdamConfigurationSettings { get; }
        string FlareOnboardingServiceUrl { get; }
        string FlareOnboardingServiceResourceId { get; }
        string InvoiceFinanceApi { get; }
        string InvoiceFinanceResourceId { get; }
        string AuditNotificationServiceBusQueueConnectionString { get; }
        string AuditNotificationServiceBusQueueName { get; }
        string PopeyeApiUrl { get; }
        string PopeyeApiDeveloperKey { get; }
    }

    /// <summary>Where the Popeye (online invoice) API is, the key it is called with, and how long a request may take.</summary>
    public interface IPopeyeConfigurationSettings
    {
        string BaseUrl { get; }
        string ApiKey { get; }
        TimeSpan RequestTimeout { get; }
    }

    public interface IIdamConfigurationSettings
    {
        string AuthorizationServerHost { get; }
        string SecondaryClientId { get; }
        string SecondaryClientSecret { get; }
    }

    public interface IConnection
    {
        bool IsForInProcMode { get; }
    }

    public interface ILicence
    {
        bool ProductHasPayrollAvailable { get; }
        bool ProductHasMultiCurrencyAvailable { get; }
        Guid? DataFileGuid { get; }
        IProductProfile ProductProfile { get; }
    }

    public interface IProductProfile
    {
        ProductCode ProductCode { get; }
        ComplianceRegion ComplianceRegion { get; }
    }

    /// <summary>A company file as the business layer sees it: it hands out data sessions.</summary>
    public interface IIntCompanyFile : ICompanyFile
    {
        IDataSession GetNewDataSession();
    }

    public interface IDomainObject
    {
    }

    /// <summary>An object a helper service fills and validates field by field (a screen's helper object).</summary>
    public interface IHelperObjectBase
    {
    }

    public interface IEntity : IDomainObject
    {
        int Id { get; set; }
    }

    public interface IUser : IEntity
    {
    }

    public interface IBusinessObject : IEntity
    {
        bool IsNew { get; set; }
    }

    public interface IAggregateRoot : IBusinessObject
    {
    }

    /// <summary>A debit or credit of a journal transaction, as the transaction journal screen lists it.</summary>
    public interface IFindTransactionDebitCredit : IEntity
    {
        int JournalTransactionId { get; set; }
        int? AccountId { get; set; }
        DateTime? DateOccurred { get; set; }
        VALNEVIK.Huxley.API.SourceJournalType SourceJournalType { get; set; }
        string EventId { get; set; }
        string Memo { get; set; }
        decimal Debit { get; set; }
        decimal Credit { get; set; }
    }

    public interface IRowVersion
    {
        byte[] ChangeCtr { get; set; }
    }

    public interface IObjectContainer
    {
    }

    public interface IDataSession : IDisposable
    {
    }

    public interface IUnitOfWork : IDataSession
    {
        VALNEVIK.Huxley.DataAccessLayer.Data.IMemoizer Memoizer { get; }
    }

    public interface IObjectSetVersion
    {
        SetType SetType { get; }
        ulong SetVersion { get; }
        int SetRowCount { get; }
        int SetMaxRecordId { get; }
        bool IsValid();
    }

    public interface ICreateFromTemplateAction : VALNEVIK.Huxley.API.Entities.IAction
    {
        int TemplateId { get; set; }
        string CustomNumber { get; set; }
        bool UseCustomNumber { get; set; }
    }

    public interface IMutableAmount
    {
        decimal Value { get; set; }
    }

    public interface IBankFileFormatOptions
    {
        BankFileFormats Type { get; }
        string Name { get; }
        string FileExtension { get; }
    }

    public interface IRowVersionSummary
    {
        ulong MaxRowVersion { get; }
        int TotalRowCount { get; }
        int AddedRowCount { get; }
    }

    /// <summary>The company file's BAS link settings: how it reports its BAS (GST, PAYG withholding and instalments, FBT, fuel tax credits), for a reporting month.</summary>
    public interface IBASLinkOptions : IBusinessObject
    {
        short ReportingMonth { get; set; }
        int ReportingYear { get; set; }
        bool Is13PeriodUsed { get; set; }
        BASGSTReportinFreq GSTReportingFreq { get; set; }
        BASGSTOption GSTOption { get; set; }
        BASAccountingBasis GSTAccountingBasis { get; set; }
        BASCalcMethod GSTCalcMethod { get; set; }
        bool IsSimplifiedAccountingMethod { get; set; }
        decimal GSTFreeSalesRate { get; set; }
        decimal GSTFreePurchasesRate { get; set; }
        decimal GSTInstalmentAmount { get; set; }
        bool IsClaimFuelTaxCredits { get; set; }
        BASPAYGWithholdingFreq PAYGWithholdingFreq { get; set; }
        BASPAYGInstallmentRepFreq PAYGInstallmentRepFreq { get; set; }
        BASAccountingBasis PAYGInstalmentAccountingBasis { get; set; }
        BASPAYGInstalmentOption PAYGInstalmentOption { get; set; }
        decimal PAYGInstalmentRate { get; set; }
        decimal PAYGInstalmentAmount { get; set; }
        bool HasFBTObligations { get; set; }
        decimal FBTInstalmentAmount { get; set; }
    }

    /// <summary>The product's text resources that this code reads.</summary>
    public static class Languages
    {
        public const string EmployeePaymentEventService_StatementDateText = "Pay {0}";
        public const string ReversalMemoText = "Reversal of {0} dated {1}";
    }

    public static class ListItemExtensions
    {
        /// <summary>Removes the items that match.</summary>
        public static void RemoveItem<T>(this IList<T> list, Func<T, bool> match)
        {
            foreach (var item in list.Where(match).ToList())
            {
                list.Remove(item);
            }
        }
    }
}
