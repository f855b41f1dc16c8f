// Stand-in for the product's API model (VALNEVIK.Huxley.API.Enums): the enums this layer names.
using System.ComponentModel;

namespace VALNEVIK.Huxley.API.Enums
{
    public enum BusinessEventOfType
    {
        Sale,
        Purchase,
        ReceiveMoney,
        SpendMoney,
        TransferMoney,
        Adjustment,
        CompanyFile,
        EmployeePaymentEvent,
        General,
        PayBill,
        ReceivePayment,
        Settle,
        SettlePurchaseReturn,
        SettleSaleReturnEvent
    }

    public enum IdentifierSequenceEventType
    {
        DirectEntrySpendMoney,
        SaleInvoice,
        SaleOrder,
        SaleQuote
    }

    public enum ElectronicPaymentTypes
    {
        CashPayment,
        PayBill,
        Employee,
        PayLiability
    }

    public enum PayDirectRegistrationStatus
    {
        NotRegistered,
        Registered
    }

    public enum InvoicePaymentScheduleStatus
    {
        Unpaid,
        PartiallyPaid,
        PaidInFull,
        Partial = PartiallyPaid,
        NotDue = Unpaid,
        PartPaid = PartiallyPaid,
        Paid = PaidInFull
    }

    /// <summary>
    /// How a document is to be delivered, numbered as the exports write it as a letter (0 A, 1 P, 2 E, 3 B) and the sales, spend money
    /// and card imports read the letter back: no printing or emailing (the sales import's Ask), print, email, both. The purchase
    /// import reads P as PickPack and B as Split, the same values; its A (Print) exports as P.
    /// </summary>
    public enum DocumentAction
    {
        None,
        Unknown = None,
        Ask = None,
        NoPrintOrEmail = None,
        Print,
        Email,
        PrintAndEmail,
        Both = PrintAndEmail,
        PickPack = Print,
        Split = Both,
        PrintForm,
        PrintAdvice,
        PrintCheque,
        PrintDocument,
        EmailDocument,
        Template,
        Recurring,
        Approve
    }

    /// <summary>The layout of the sales to list for printing or emailing.</summary>
    public enum SaleType
    {
        ServiceOnly,
        ItemOnly,
        ProfessionalOnly,
        TimeBillingOnly,
        Ask
    }

    /// <summary>What timesheets do: populate the pay run with their hours, or only record the hours (and activity slips).</summary>
    public enum PreferencesUseTimesheetsAction
    {
        None,
        PopulateOnPayrun,
        RecordOnly
    }

    /// <summary>What a purchase is checked against for duplicates: its purchase order number, its supplier's invoice number, or both.</summary>
    public enum PreferencesWarnForDuplicateOnPurchasesAction
    {
        None,
        WarnOnDuplicatePONumber,
        WarnOnDuplicateSupplierInvoice,
        WarnOnDuplicatePONumberAndSupplierInvoice
    }

    /// <summary>How a wages payroll category pays: a salary, or wages by the hour.</summary>
    public enum WagePayrollCategoryType
    {
        Salary,
        Hourly
    }

    /// <summary>What a sale is checked against for duplicates: its invoice number, its customer's purchase order number, or both.</summary>
    public enum PreferencesWarnForDuplicateOnSaleAction
    {
        None,
        Invoices,
        CustomerPO,
        Both
    }

    public enum PreferencesIfCreditLimitExceededOnSaleAction
    {
    }

    public enum BankFileFormats
    {
        ABA,
        ANZ,
        ANZRaidiusPayroll,
        ASB,
        BNZ,
        CityBank,
        HSBCBatch,
        HSBCBulk,
        Kiwibank,
        Lgb,
        NationalBank,
        Nwb,
        OnlinePurplePay,
        RaboBank,
        TSB,
        Westpac
    }

    public enum LayoutType
    {
        NotSet,
        None,
        DefaultValue,
        Invoice,
        Quote,
        Item,
        ItemAccessOnly,
        ItemAndService,
        Service,
        Professional,
        TimeBilling,
        Miscellaneous,
        EmailDetails
    }

    /// <summary>What a new bill is loaded from; None (the default) is a new bill of its own.</summary>
    public enum PurchaseBillLoadAction
    {
        None,
        Quote,
        PurchaseOrder,
        Template
    }

    public enum PurchaseOrderLoadAction
    {
        GetNew,
        GetById,
        GetFromMultiSelect,
        GetFromPurchaseQuote,
        GetFromSaleOrder,
        GetFromSaleQuote,
        GetFromTemplate,
        NewFromItem
    }

    public enum CompanyDefaultFormType
    {
        InvoiceService,
        InvoiceItem,
        InvoiceProfessional,
        InvoiceTimeBilling
    }

    public enum SaleEventContainerLoadingAction
    {
        None,
        ConvertFromQuote,
        ConvertFromSalesOrder,
        ConvertFromTemplate
    }

    public enum PayrollCategoryType
    {
        Deduction,
        Entitlement,
        ExpensePayrollCategory,
        SuperannuationExpense,
        SuperannuationDeductionAfterTax,
        SuperannuationDeductionBeforeTax,
        Wage,
        Tax,
        Expense = ExpensePayrollCategory
    }

    public enum WageType
    {
        Wages,
        HourlyWages
    }

    /// <summary>The three shares an employee's pay may be split into, as the keys of its pay allocations.</summary>
    public enum EmployeePayAllocationType
    {
        Type1 = 1,
        Type2,
        Type3
    }

    public enum DeductionCalculationBasisPayrollCategoryType
    {
        Wages,
        WagesGroup
    }

    public enum DeductionLimitPayrollCategoryType
    {
        Wages,
        WagesGroup
    }

    public enum EntitlementCalculationBasisPayrollCategoryType
    {
        WagesPayrollCategory,
        HourlyGroupPayrollCategory
    }

    public enum EntitlementExemptPayrollCategoryType
    {
    }

    public enum ExpenseCalculationBasisPayrollCategoryType
    {
        Wages,
        WagesGroup,
        Deduction,
        SuperannuationDeductionBeforeTax,
        SuperannuationDeductionAfterTax,
        ExpensePayrollCategory
    }

    public enum ExpenseLimitPayrollCategoryType
    {
        Wages,
        WagesGroup,
        Deduction,
        SuperannuationDeductionBeforeTax,
        SuperannuationDeductionAfterTax,
        ExpensePayrollCategory
    }

    public enum ExpenseExemptPayrollCategoryType
    {
    }

    public enum SuperCalculationBasisPayrollCategoryType
    {
        SuperCalcBasisWagesCategory,
        SuperCalcBasisWagesGroupCategory
    }

    public enum SuperLimitPayrollCategoryType
    {
        SuperWagesCategory,
        SuperWagesGroupCategory
    }

    public enum SuperannuationCalculationBasis
    {
        UserDefined
    }

    public enum PayrollSetupStatus
    {
    }

    /// <summary>Where the super rate change assistant stands; 0 is not started.</summary>
    public enum SuperRateAssistantState
    {
        BeforePayrun = 1
    }

    public enum ActionTemplateType
    {
        SaleInvoice,
        SaleQuote,
        SaleOrder
    }

    /// <summary>The kinds of email a company sends (flags: an email variable may apply to several); a sale order's is the checkout email.</summary>
    [System.Flags]
    public enum EmailType
    {
        NewInvoiceEmail = 1,
        CheckoutEmail = 2,
        QuoteEmail = 4,
        Statement = 8,
        Receipt = 16,
        ReceiptMobileApp = 32,
        All = NewInvoiceEmail | CheckoutEmail | QuoteEmail | Statement | Receipt | ReceiptMobileApp,
        Invoice = NewInvoiceEmail,
        Quote = QuoteEmail,
        SaleOrder = CheckoutEmail,
        Order = CheckoutEmail,
        CashReceipt = Receipt,
        Sale = NewInvoiceEmail,
        SaleQuote = QuoteEmail
    }

    public enum FlareOnboardingJourneyType
    {
        Onboarding
    }

    public enum FlareOnboardingJourneyCategory
    {
        NewEmployee
    }

    public enum FlareOnboardingBenefitsStatus
    {
        NotSignedUp,
        SignedUp
    }

    public enum FlareOnboardingInvitationFlowType
    {
        Legacy
    }

    public enum FlareOnboardingInviteStatus
    {
        User_Invited
    }

    // BAS reporting options. Two versions of the BAS link code name the same choices differently; the aliases keep their values.
    public enum BASGSTReportinFreq
    {
        Monthly,
        Regular,
        Yearly,
        Never,
        Every1Month = Monthly,
        Every3Months = Regular,
        EveryYearQtrBas = Yearly,
        EveryQuarterQtrBas = Never
    }

    public enum BASGSTOption
    {
        DefaultOption,
        ChangingOnlyGSTAccounts,
        RoundingAmounts,
        PriorOption = DefaultOption,
        StandardOption = ChangingOnlyGSTAccounts,
        AdjustmentOption = RoundingAmounts
    }

    public enum BASAccountingBasis
    {
        Cash,
        Accrual
    }

    public enum BASCalcMethod
    {
        DerivedFromAccounts,
        CalculationSheet
    }

    public enum BASPAYGWithholdingFreq
    {
        Monthly,
        Quarterly,
        Never,
        EveryMonthly = Monthly,
        EveryQuarterly = Quarterly,
        EveryNoWHTPayments = Never
    }

    public enum BASPAYGInstallmentRepFreq
    {
        Quarterly,
        Yearly,
        Never,
        Annually = Yearly,
        NoInstallment = Never
    }

    public enum BASPAYGInstalmentOption
    {
    }

    public enum OnlinePaymentMethod
    {
        None,
        ArLink,
        EFTPOS
    }

    /// <summary>When payment is due, numbered as the card import codes it (0 to 5); paid at once by card or with no credit terms: on delivery or before.</summary>
    public enum TermsPaymentType
    {
        COD,
        PrePaid,
        InAGivenNumberOfDays,
        OnADayOfTheMonth,
        NumberOfDaysAfterEndOfMonth,
        DayOfMonthAfterEndOfMonth,
        NoCreditTerms = COD,
        CreditCard = PrePaid,
        NetAccountAmount
    }

    /// <summary>Why an employee was paid an employment termination payment.</summary>
    public enum EtpCodeType
    {
    }

    public enum AustralianState
    {
    }

    public enum PrintingReceiptType
    {
        CashReceipt,
        ReceivePayment
    }

    public enum NoticeType
    {
    }

    /// <summary>How a search treats the thirteenth (year-end adjustments) period; the code names none of its values.</summary>
    public enum Period13Options
    {
    }

    /// <summary>Where the money of a payment or refund came from or went to (a merchant: an online card payment).</summary>
    public enum TransactionSourceOption
    {
        Merchant
    }
}
