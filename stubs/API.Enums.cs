// Stand-in for the product's API model (VALNEVIK.Huxley.API.Enums): the enums this layer names.
using System.ComponentModel;

namespace VALNEVIK.Huxley.API.Enums
{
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
        WagesPayrollCategory
    }

    public enum InvoicePaymentScheduleStatus
    {
        Unpaid,
        PartiallyPaid,
        PaidInFull
    }

    public enum PreferencesWarnForDuplicateOnSaleAction
    {
    }

    public enum PreferencesIfCreditLimitExceededOnSaleAction
    {
    }
}
