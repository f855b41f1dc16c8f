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
        TransferMoney
    }

    public enum IdentifierSequenceEventType
    {
        DirectEntrySpendMoney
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
        Partial = PartiallyPaid
    }

    public enum DocumentAction
    {
        None,
        Print,
        Email,
        PrintAndEmail
    }

    public enum PreferencesWarnForDuplicateOnSaleAction
    {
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

    public enum PurchaseBillLoadAction
    {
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
        SuperannuationDeductionBeforeTax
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

    public enum EmailType
    {
        Invoice,
        Quote,
        SaleOrder
    }

    public enum ActionTemplateType
    {
        SaleInvoice,
        SaleQuote,
        SaleOrder
    }
}
