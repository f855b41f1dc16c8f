// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities): the entity contracts this layer reads and writes.
// Their instances are the generic entity stand-in (GenericEntity) kept in the company file's store.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>
    /// A linked account. The names the versions of the code read one linked account by are one value: current earnings, receivables, payables,
    /// undeposited funds, the bank account for electronic payments and freight income each have their names after the others.
    /// </summary>
    public enum DefaultAccountSettingType
    {
        BankAccountFee,
        PurchasesPaymentAccount,
        PuchaseReceiveGoodsAndServicesTaken,
        ExchangeRateVarianceAccountId,
        CostOfSale,
        ProfitAndLoss_CurrentEarnings,
        CashFlowOperatingActivities,
        TradeDebtors,
        TradeCreditors,
        CoreBanking,
        TaxFundsAccountForBill,
        AccountPurchases,
        AccountPurchasesGoodsReceivedButNotInvoiced,
        ReceiveItemDefaultLiability,
        PayBillOrderBalanceAccount,
        PayBillPayingAccount,
        SalesFreightChargesAccount,
        UndepositedFunds,
        Bank,
        Deposit,
        BankingAccount,
        ElectronicPaymentAccount,
        SaleSales,
        PaymentsBankAccount,
        DefaultBankAccount,
        DefaultSalesHistoryAccount,
        WagesExpense,
        FreightChargedToYou,
        BoughtInventoryService,
        ParerosCapital,
        Receipts,
        PaymentsToSupplierTaxAccount,
        PayBillAccount,
        GoodsReceived,
        ChequePayments,
        BankAccountCustomerReceipts,
        PayBill,
        CurrentEarningsAccount = ProfitAndLoss_CurrentEarnings,
        TradeDebtorsControlAccount = TradeDebtors,
        CustomerCardAccount = TradeDebtors,
        AccountReceivable = TradeDebtors,
        TradeCreditorsAccount = TradeCreditors,
        TradeCreditorsControlAccount = TradeCreditors,
        AccountsPayableRTNC = TradeCreditors,
        AccountsPayablePrincipal = TradeCreditors,
        UndepositedFundsAccount = UndepositedFunds,
        UndepositedFundsAccountSet = UndepositedFunds,
        DefaultElectronicPaymentBankAccount = ElectronicPaymentAccount,
        FreightRevenue = SalesFreightChargesAccount
    }


    public enum InvoiceLayoutType
    {
        DefaultValue,
        Service,
        Item,
        Professional,
        TimeBilling,
        ItemAndService,
        ItemAccessOnly
    }

    public enum PurchaseLayoutType
    {
        DefaultValue,
        Service,
        Item,
        Professional,
        ItemAndService,
        EmailDetails,
        NotSet = DefaultValue
    }

    // Numbered as the account number's first digit (EasyAddAccountService reads it from "^[1-68-9]").
    public enum AccountType
    {
        All = 0,
        Asset = 1,
        Liability = 2,
        Equity = 3,
        Income = 4,
        CostOfSales = 5,
        COS = CostOfSales,
        Expense = 6,
        OtherIncome = 8,
        OtherExpense = 9,
        Assets = Asset,
        Liabilities = Liability,
        Expenses = Expense,
        OtherExpenses = OtherExpense,
        OtherRevenue = OtherIncome,
        SalesCostOfSales = CostOfSales,
        OwnerEquity = Equity
    }

    /// <summary>
    /// An account's detailed type, numbered as the account export codes it (0 to 16 as the export names them; the import's names
    /// of other versions follow, and those that name the same type are the same value).
    /// </summary>
    public enum SubAccountType
    {
        Unknown = 0,
        Bank = 1,
        AccountsReceivable = 2,
        OtherCurrentAsset = 3,
        FixedAsset = 4,
        OtherAsset = 5,
        CreditCard = 6,
        AccountsPayable = 7,
        OtherCurrentLiability = 8,
        LongTermLiability = 9,
        OtherLiability = 10,
        Equity = 11,
        Income = 12,
        CostOfSales = 13,
        Expense = 14,
        OtherIncome = 15,
        OtherExpense = 16,
        Cash = 17,
        IncomeTaxPayable = 18,
        PayrollTaxPayable = 19,
        RetainedEarnings = 20,
        CurrentEarnings = 21,
        TaxExpense = 22,
        AmortisationExpense = 23,
        DeprRecoupExpense = 24,
        DepreciationExpense = 25,
        GST = 26,
        PAYG = 27,
        PAYGWHT = 28,
        TaxPayable = 29,
        Asset = OtherAsset,
        Revenue = Income,
        COS = CostOfSales,
        Expenses = Expense,
        OtherExpenses = OtherExpense,
        OwnerEquity = Equity,
        OtherRevenue = OtherIncome,
        SalesCostOfSales = CostOfSales,
        Banking = 30,
        ElectronicPaymentBanking = 31,
        Card = 32
    }

    /// <summary>How an account shows on the statement of cash flows; the import and export write it O, I or F (the versions name them twice).</summary>
    public enum CashFlowClassification
    {
        OperatingActivities = 0,
        InvestingActivities = 1,
        FinancingActivities = 2,
        Outflow = OperatingActivities,
        Inflow = InvestingActivities,
        Excluded = FinancingActivities
    }

    [ImportExport(ImportExportAttributeName.Account_Number, "AccountNumber", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.Account_Name, "AccountName")]
    [ImportExport(ImportExportAttributeName.Account_Header, "IsHeader")]
    [ImportExport(ImportExportAttributeName.Account_Balance, "OpeningBalance")]
    [ImportExport(ImportExportAttributeName.Account_Type, "AccountType")]
    [ImportExport(ImportExportAttributeName.Account_TaxCode, "TaxCodeId")]
    [ImportExport(ImportExportAttributeName.Account_Currency, "CurrencyId")]
    [ImportExport(ImportExportAttributeName.Account_Inactive, "IsInActive")]
    [ImportExport(ImportExportAttributeName.Account_LinkCode, "AccountantLinkCode")]
    [ImportExport(ImportExportAttributeName.Account_BankNumber, "BankingDetails.BankDetails.BankNumber")]
    [ImportExport(ImportExportAttributeName.Account_BankAccountNumber, "BankingDetails.BankDetails.BankAccountNumber")]
    [ImportExport(ImportExportAttributeName.Account_BankAccountName, "BankingDetails.BankDetails.BankAccountName")]
    [ImportExport(ImportExportAttributeName.Account_CreateBankFile, "BankingDetails.CreateBankFile")]
    [ImportExport(ImportExportAttributeName.Account_CompanyTradingName, "BankingDetails.CompanyTradingName")]
    [ImportExport(ImportExportAttributeName.Account_BankCode, "BankingDetails.BankCode")]
    [ImportExport(ImportExportAttributeName.Account_DirectEntryUserId, "BankingDetails.DirectEntryUserId")]
    [ImportExport(ImportExportAttributeName.Account_SelfBalancing, "BankingDetails.IncludeSelfBalancingTransaction")]
    [ImportExport(ImportExportAttributeName.Account_Description, "AccountDescription")]
    [ImportExport(ImportExportAttributeName.Account_CashFlowClassification, "ClassificationForStatementOfCashFlow")]
    [ImportExport(ImportExportAttributeName.Account_ReportSubtotal, "ReportSubtotal")]
    [ImportExport(ImportExportAttributeName.Account_LastChequeNumber, "LastChequeNumber")]
    [ImportExport(ImportExportAttributeName.Account_ParentAccount, "ParentAccountIdentifier")]
    [ImportExport(ImportExportAttributeName.Budgets_AccountNumber, "AccountNumber", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.Budgets_AccountName, "AccountName")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod1, "Budgets.ThisYearPeriod1")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod2, "Budgets.ThisYearPeriod2")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod3, "Budgets.ThisYearPeriod3")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod4, "Budgets.ThisYearPeriod4")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod5, "Budgets.ThisYearPeriod5")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod6, "Budgets.ThisYearPeriod6")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod7, "Budgets.ThisYearPeriod7")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod8, "Budgets.ThisYearPeriod8")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod9, "Budgets.ThisYearPeriod9")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod10, "Budgets.ThisYearPeriod10")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod11, "Budgets.ThisYearPeriod11")]
    [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod12, "Budgets.ThisYearPeriod12")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod1, "Budgets.NextYearPeriod1")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod2, "Budgets.NextYearPeriod2")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod3, "Budgets.NextYearPeriod3")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod4, "Budgets.NextYearPeriod4")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod5, "Budgets.NextYearPeriod5")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod6, "Budgets.NextYearPeriod6")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod7, "Budgets.NextYearPeriod7")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod8, "Budgets.NextYearPeriod8")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod9, "Budgets.NextYearPeriod9")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod10, "Budgets.NextYearPeriod10")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod11, "Budgets.NextYearPeriod11")]
    [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod12, "Budgets.NextYearPeriod12")]
    public interface IAccount : IAggregateRoot
    {
        int? ForeignCurrencyId { get; set; }
        int Level { get; set; }
        int? ParentAccountId { get; set; }
        bool IsSystem { get; set; }
        bool IsImmutable { get; set; }
        bool ReportSubtotal { get; set; }
        string AccountantLinkCode { get; set; }
        string AccountDescription { get; set; }
        CashFlowClassification ClassificationForStatementOfCashFlow { get; set; }
        bool IsProfitAndLossAccount { get; }
        IAccountBankingDetails BankingDetails { get; set; }
        bool IsHeader { get; set; }
        bool IsDetail { get; set; }
        bool IsBalanceSheet { get; set; }
        SubAccountType SubType { get; set; }
        string Identifier { get; set; }
        string AccountName { get; set; }
        bool IsVisible { get; set; }
        int? TaxCodeId { get; set; }
        AccountType AccountType { get; set; }
        bool IsPostable { get; set; }
        IMutableAmount OpeningBalance { get; }
    }

    /// <summary>
    /// A tax code's kind, numbered as the import file writes it (0 is a consolidated code). The versions of this layer name some kinds
    /// twice: a tax (GST) code, a sales tax with a threshold (luxury car tax), an import duty (tariff), and the consolidated code that
    /// includes others.
    /// </summary>
    public enum TaxCodeType
    {
        None = -1,
        Consolidated = 0,
        Gst = 1,
        Sales = 2,
        Input = 3,
        Purchase = 4,
        Duty = 5,
        Customerpay = 6,
        ExemptIn = 7,
        ExemptOut = 8,
        NotReportIn = 9,
        OperateIn = 10,
        Undefined = 11,
        InputTaxed = 12,
        ImportDuty = 13,
        SalesTax = 14,
        VoluntaryWithholdings = 15,
        NoABNTFN = 16,
        Exempt = 17,
        Free = 18,
        DutyAndTax = 19,
        Tax = Gst,
        Lct = Sales,
        Tariff = Duty,
        InclusiveTaxCode = Consolidated,
        GSTVAT = Gst,
        LuxuryCarTax = Lct,
        NonGst = NotReportIn,
        ExportCode = ExemptOut,
        TaxFreeCode = ExemptIn,
        Purchases = Purchase,
        Normal = 20,
        Capital = 21,
        GroupOfCapital = 22,
        GroupOfBarter = 23,
        GSTTax = Gst,
        LCTTax = Lct,
        NOTTax = NotReportIn,
        FPTTax = ExemptIn,
        CanadianPSTTax = ExemptOut,
        VATTax = InputTaxed,
        SSTTax = Duty,
        Group = Consolidated,
        Basic = Undefined,
        NotCollected = Customerpay,
        Combo = Consolidated,
        Composite = Consolidated,
        GST = Gst,
        BalanceDue = VoluntaryWithholdings,
        Withheld = NoABNTFN,
        TaxableCapital = Gst,
        NonTaxable = NotReportIn,
        ExGST = ExemptOut,
        NotReportable = NotReportIn,
        ExemptFromGst = ExemptIn,
        Incapacity = Free,
        Export = ExemptOut
    }

    /// <summary>The tax a line carries: its tax code and the tax amount.</summary>
    public interface ITaxTransaction : IBusinessObject
    {
        int TaxCodeId { get; set; }
        IMutableAmount EffectiveTaxAmount { get; }
        decimal EffectiveTaxAmountForeign { get; set; }
        IList<ITaxTransactionComponent> Component { get; }
    }

    /// <summary>The tax of one tax code of a line's tax (a consolidated code has one for each code it includes).</summary>
    public interface ITaxTransactionComponent : IBusinessObject
    {
        decimal Rate { get; set; }
        decimal? AmountForeign { get; set; }
        int TaxCodeId { get; set; }
        IMutableAmount Amount { get; }
    }

    /// <summary>The tax withheld of a line (no ABN withholding, voluntary withholding): it lessens what is paid.</summary>
    public interface IWithheldComponent : ITaxTransactionComponent
    {
    }

    [ImportExport(ImportExportAttributeName.NonConTaxCode_Code, "Code", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_Description, "Description")]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_Type, "CodeType", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_Rate, "Rate", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_TaxCollectedAccount, "CollectedAccountId")]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_TaxPaidAccount, "PaidAccountId")]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_LinkedCard, "LinkedCardId")]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_Threshold, "Threshold", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.NonConTaxCode_IncludeInGstReturn, "IncludeInGstReturn", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.NewZealand)]
    [ImportExport(ImportExportAttributeName.ConTaxCode_Code, "Code", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.ConTaxCode_Description, "Description")]
    [ImportExport(ImportExportAttributeName.ConTaxCode_Children, "Children", IsMandatory = true)]
    public interface ITaxCode : IAggregateRoot
    {
        string Code { get; set; }
        string Description { get; set; }
        TaxCodeType CodeType { get; set; }
        double Rate { get; set; }
        int? CollectedAccountId { get; set; }
        int? PaidAccountId { get; set; }
        int? LinkedCardId { get; set; }
        decimal Threshold { get; set; }
        bool IncludeInGstReturn { get; set; }
        bool IsSystem { get; set; }
        bool IsDutyTax { get; set; }
        IList<int> Children { get; }
        bool IsWithholding { get; set; }
    }

    [ImportExport(ImportExportAttributeName.ContactLog_LastName, "Name")]
    [ImportExport(ImportExportAttributeName.ContactLog_FirstName, "Name2")]
    [ImportExport(ImportExportAttributeName.ContactLog_CardId, "CardId")]
    [ImportExport(ImportExportAttributeName.ContactLog_CardRecordId, "CardRecordId")]
    [ImportExport(ImportExportAttributeName.ContactLog_Contact, "ContactName")]
    [ImportExport(ImportExportAttributeName.ContactLog_Date, "Date")]
    [ImportExport(ImportExportAttributeName.ContactLog_Notes, "Notes")]
    [ImportExport(ImportExportAttributeName.ContactLog_ElapsedTime, "ElapsedTime")]
    [ImportExport(ImportExportAttributeName.ContactLog_RecontactDate, "ReContactDate")]
    [ImportExport(ImportExportAttributeName.ContactLog_RemoveFromAlert, "RemoveFromContactAlert")]
    [ImportExport(ImportExportAttributeName.ContactLog_RecordId, "ContactLogRecordId")]
    public interface IContactLog : IAggregateRoot
    {
        int CardId { get; set; }
        DateTime ContactDate { get; set; }
        string ContactName { get; set; }
        int ElapseTime { get; set; }
        DateTime? NextContactDate { get; set; }
        string Notes { get; set; }
    }

    public interface IEmployeePayrollDetails : IAggregateRoot
    {
        IList<PayrollAU.IEmployeePayrollDetailsLineBase> StandardPay { get; }
        IList<PayrollAU.IEmployeePayrollDetailsEntitlementAccrual> EntitlementAccruals { get; }
        int? WagesExpenseAccountId { get; set; }
        StpEmploymentBasis StpEmploymentBasis { get; set; }
        EmploymentCategory EmploymentCategory { get; set; }
        string PaySlipEmail { get; set; }
        int EmployeeId { get; set; }
        decimal CostPerHour { get; set; }
        decimal BillingRate { get; set; }
        PayrollAU.EmploymentType EmploymentBasis { get; set; }
        int? EmploymentClassificationId { get; set; }
        DateTime? DateOfBirth { get; set; }
        Gender EmployeeGender { get; set; }
        DateTime? StartDate { get; set; }
        DateTime? TerminationDate { get; set; }
        PayrollAU.FrequencyOfPay PayFrequency { get; set; }
        decimal WeeklyPayPeriodHours { get; set; }
        int? SuperannuationFundId { get; set; }
        string SuperannuationFundMembershipNumber { get; set; }
        string TaxFileNumber { get; set; }
        int? TaxTableId { get; set; }
        decimal WithholdingVariationRate { get; set; }
        decimal TotalRebates { get; set; }
        decimal ExtraTax { get; set; }
        int? CategoryId { get; set; }
        PayrollAU.EmploymentStatus Status { get; set; }
        PayrollAU.PaySlipDeliveryOptions PaySlipDelivery { get; set; }
        string Memo { get; set; }
        PayrollAU.EmployeePayBasis PayBasis { get; set; }
        decimal HourlyRate { get; set; }
        decimal AnnualSalary { get; set; }
        PayrollAU.IEmployeeTerminationDetailsVO TerminationDetails { get; set; }
    }

    /// <summary>A supplier's bill (purchase invoice), also a debit (negative bill), a discount or a finance charge.</summary>
    public partial interface IPurchaseEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        string Address { get; set; }
        string ReferenceForCard { get; set; }
        bool IsOverpaid { get; set; }
        DocumentAction DocumentActionIntended { get; set; }
        string DateInvoices { get; set; }
        string DeliveryStatus { get; set; }
        DateTime? ShippingDate { get; set; }
        string EventId { get; set; }
        int? CardId { get; set; }
        int? AccountId { get; set; }
        int? CategoryId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
        IMutableAmount EffectiveTaxAmount { get; }
        decimal EffectiveTaxAmountForeign { get; set; }
        IMutableAmount AllocatedAmount { get; }
        decimal AllocatedAmountForeign { get; set; }
        IMutableAmount PaidToDate { get; }
        decimal PaidToDateForeign { get; set; }
        bool IsForeignPurchase { get; }
        bool IsReversal { get; set; }
        IList<IPurchaseEventLineBase> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        Guid? UID { get; set; }
        Guid? LifecycleUID { get; set; }
        int? SourceTemplateId { get; set; }
        ITerm CreditTerms { get; set; }
    }

    /// <summary>A card as the business layer keeps it inside.</summary>
    public interface IIntCard : ICard
    {
    }

    [ImportExport(ImportExportAttributeName.Card_LastName, "Name")]
    [ImportExport(ImportExportAttributeName.Card_FirstName, "Name2")]
    [ImportExport(ImportExportAttributeName.Card_CardId, "CardId")]
    [ImportExport(ImportExportAttributeName.Card_Inactive, "IsVisible")]
    [ImportExport(ImportExportAttributeName.Card_Currency, "AssignedCurrencyId")]
    [ImportExport(ImportExportAttributeName.Card_Notes, "Notes")]
    [ImportExport(ImportExportAttributeName.Card_RecordId, "RecordId")]
    [ImportExport(ImportExportAttributeName.Card_Address1Line1, "Address1Line1")]
    [ImportExport(ImportExportAttributeName.Card_Address1Line2, "Address1Line2")]
    [ImportExport(ImportExportAttributeName.Card_Address1Line3, "Address1Line3")]
    [ImportExport(ImportExportAttributeName.Card_Address1Line4, "Address1Line4")]
    [ImportExport(ImportExportAttributeName.Card_Address1City, "Address1City")]
    [ImportExport(ImportExportAttributeName.Card_Address1State, "Address1State")]
    [ImportExport(ImportExportAttributeName.Card_Address1Postcode, "Address1Postcode")]
    [ImportExport(ImportExportAttributeName.Card_Address1Country, "Address1Country")]
    [ImportExport(ImportExportAttributeName.Card_Address1Phone1, "Address1Phone01")]
    [ImportExport(ImportExportAttributeName.Card_Address1Phone2, "Address1Phone02")]
    [ImportExport(ImportExportAttributeName.Card_Address1Phone3, "Address1Phone03")]
    [ImportExport(ImportExportAttributeName.Card_Address1Fax, "Address1Fax")]
    [ImportExport(ImportExportAttributeName.Card_Address1Email, "Address1Email")]
    [ImportExport(ImportExportAttributeName.Card_Address1Website, "Address1WebAddress")]
    [ImportExport(ImportExportAttributeName.Card_Address1Salutation, "Address1Salutation")]
    [ImportExport(ImportExportAttributeName.Card_Address2Line1, "Address2Line1")]
    [ImportExport(ImportExportAttributeName.Card_Address2Line2, "Address2Line2")]
    [ImportExport(ImportExportAttributeName.Card_Address2Line3, "Address2Line3")]
    [ImportExport(ImportExportAttributeName.Card_Address2Line4, "Address2Line4")]
    [ImportExport(ImportExportAttributeName.Card_Address2City, "Address2City")]
    [ImportExport(ImportExportAttributeName.Card_Address2State, "Address2State")]
    [ImportExport(ImportExportAttributeName.Card_Address2Postcode, "Address2Postcode")]
    [ImportExport(ImportExportAttributeName.Card_Address2Country, "Address2Country")]
    [ImportExport(ImportExportAttributeName.Card_Address2Phone1, "Address2Phone01")]
    [ImportExport(ImportExportAttributeName.Card_Address2Phone2, "Address2Phone02")]
    [ImportExport(ImportExportAttributeName.Card_Address2Phone3, "Address2Phone03")]
    [ImportExport(ImportExportAttributeName.Card_Address2Fax, "Address2Fax")]
    [ImportExport(ImportExportAttributeName.Card_Address2Email, "Address2Email")]
    [ImportExport(ImportExportAttributeName.Card_Address2Website, "Address2WebAddress")]
    [ImportExport(ImportExportAttributeName.Card_Address2Salutation, "Address2Salutation")]
    [ImportExport(ImportExportAttributeName.Card_CustomList1, "CustomList1")]
    [ImportExport(ImportExportAttributeName.Card_CustomList2, "CustomList2")]
    [ImportExport(ImportExportAttributeName.Card_CustomList3, "CustomList3")]
    [ImportExport(ImportExportAttributeName.Card_CustomField1, "CustomField1")]
    [ImportExport(ImportExportAttributeName.Card_CustomField2, "CustomField2")]
    [ImportExport(ImportExportAttributeName.Card_CustomField3, "CustomField3")]
    [ImportExport(ImportExportAttributeName.CustomerCard_BillingRate, "BillingRate")]
    [ImportExport(ImportExportAttributeName.CustomerCard_PaymentIsDue, "PaymentType")]
    [ImportExport(ImportExportAttributeName.CustomerCard_DiscountDays, "NumberOfDaysForDiscount")]
    [ImportExport(ImportExportAttributeName.CustomerCard_BalanceDueDays, "NumberOfDaysForBalanceDue")]
    [ImportExport(ImportExportAttributeName.CustomerCard_EarlyPaymentDiscount, "DiscountForEarlyPayment")]
    [ImportExport(ImportExportAttributeName.CustomerCard_LatePaymentCharge, "ChargeForLatePayment")]
    [ImportExport(ImportExportAttributeName.CustomerCard_TaxCode, "TaxCodeId")]
    [ImportExport(ImportExportAttributeName.CustomerCard_FreightTaxCode, "FreightTaxCodeId")]
    [ImportExport(ImportExportAttributeName.CustomerCard_UseCustomerTaxCode, "UseTaxCode")]
    [ImportExport(ImportExportAttributeName.CustomerCard_TaxIdNumber, "TaxIDNumber")]
    [ImportExport(ImportExportAttributeName.CustomerCard_VolumeDiscount, "VolumeDiscountRate")]
    [ImportExport(ImportExportAttributeName.CustomerCard_ABN, "ABNNumber", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.CustomerCard_ABNBranch, "ABNBranch", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.CustomerCard_IncomeAccount, "AccountId")]
    [ImportExport(ImportExportAttributeName.CustomerCard_PriceLevel, "PriceLevelId")]
    [ImportExport(ImportExportAttributeName.CustomerCard_InvoiceLayout, "LayoutType")]
    [ImportExport(ImportExportAttributeName.CustomerCard_InvoiceDelivery, "DeliveryType")]
    [ImportExport(ImportExportAttributeName.CustomerCard_PrintedForm, "PrintedForm")]
    [ImportExport(ImportExportAttributeName.CustomerCard_Memo, "Memo")]
    [ImportExport(ImportExportAttributeName.CustomerCard_PaymentMethod, "PaymentMethodId")]
    [ImportExport(ImportExportAttributeName.CustomerCard_PaymentNotes, "PaymentNotes")]
    [ImportExport(ImportExportAttributeName.CustomerCard_BSB, "BankNumber")]
    [ImportExport(ImportExportAttributeName.CustomerCard_BankAccountNumber, "AccountNumber")]
    [ImportExport(ImportExportAttributeName.CustomerCard_BankAccountName, "AccountName")]
    [ImportExport(ImportExportAttributeName.SupplierCard_PaymentIsDue, "PaymentType")]
    [ImportExport(ImportExportAttributeName.SupplierCard_DiscountDays, "NumberOfDaysForDiscount")]
    [ImportExport(ImportExportAttributeName.SupplierCard_BalanceDueDays, "NumberOfDaysForBalanceDue")]
    [ImportExport(ImportExportAttributeName.SupplierCard_EarlyPaymentDiscount, "DiscountForEarlyPayment")]
    [ImportExport(ImportExportAttributeName.SupplierCard_TaxCode, "TaxCodeId")]
    [ImportExport(ImportExportAttributeName.SupplierCard_FreightTaxCode, "FreightTaxCodeId")]
    [ImportExport(ImportExportAttributeName.SupplierCard_UseSupplierTaxCode, "UseTaxCode")]
    [ImportExport(ImportExportAttributeName.SupplierCard_TaxIdNumber, "TaxIDNumber")]
    [ImportExport(ImportExportAttributeName.SupplierCard_VolumeDiscount, "VolumeDiscountRate")]
    [ImportExport(ImportExportAttributeName.SupplierCard_ABN, "ABNNumber", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.SupplierCard_ABNBranch, "ABNBranch", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.SupplierCard_PurchaseLayout, "LayoutType")]
    [ImportExport(ImportExportAttributeName.SupplierCard_PurchaseDelivery, "DeliveryType")]
    [ImportExport(ImportExportAttributeName.SupplierCard_PrintedForm, "PrintedForm")]
    [ImportExport(ImportExportAttributeName.SupplierCard_Memo, "Memo")]
    [ImportExport(ImportExportAttributeName.SupplierCard_CostPerHour, "CostPerHour")]
    [ImportExport(ImportExportAttributeName.SupplierCard_RemittanceMethod, "RemittanceMethod")]
    [ImportExport(ImportExportAttributeName.SupplierCard_RemittanceAddress, "RemittanceAddress")]
    [ImportExport(ImportExportAttributeName.SupplierCard_ReportTaxablePayments, "ReportTaxablePayments", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.SupplierCard_BSB, "BankNumber")]
    [ImportExport(ImportExportAttributeName.SupplierCard_BankAccountNumber, "AccountNumber")]
    [ImportExport(ImportExportAttributeName.SupplierCard_BankAccountName, "AccountName")]
    [ImportExport(ImportExportAttributeName.SupplierCard_StatementText, "Detail1")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_PaymentMethod, "EmployeePaymentMethod")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BankAccounts, "NumberOfBankAccounts")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BSB, "BankNumber")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BankAccountNumber, "AccountNumber")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BankAccountName, "AccountName")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BankValue, "BankValue")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BankValueType, "BankValueType")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_StatementText, "Detail1")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_BillingRate, "BillingRate")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_CostPerHour, "CostPerHour")]
    [ImportExport(ImportExportAttributeName.EmployeeCard_TaxFileNumber, "TaxFileNumber", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.EmployeeCard_DateOfBirth, "DateOfBirth", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.EmployeeCard_Gender, "EmployeeGender", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    [ImportExport(ImportExportAttributeName.EmployeeCard_StartDate, "StartDate", Region = VALNEVIK.Huxley.API.Configuration.ComplianceRegion.Australia)]
    public interface ICard : IAggregateRoot
    {
        IList<int> CustomListValues { get; }

        string ShippingAddress { get; set; }
        int? AssignedCurrencyId { get; set; }
        CardType Type { get; set; }
        string Identifier { get; set; }
        string Name { get; set; }
        string Name2 { get; set; }
        string SupplierAbn { get; set; }
        string CompanyName { get; set; }
        bool IsIndividual { get; set; }
        Guid? UID { get; set; }
        IDictionary<int, IAddress> Addresses { get; }
        bool IsVisible { get; set; }
        string Notes { get; set; }
        IList<int> Tags { get; }
        IList<ICardCustomFieldValue> CustomFieldValues { get; }
    }

    /// <summary>One of a card's three custom fields (Index 0 to 2) and its text.</summary>
    public interface ICardCustomFieldValue
    {
        int Index { get; set; }
        string Value { get; set; }
    }

    public interface ISellingDetails
    {
        decimal? BillingRate { get; set; }
        ICreditTerms CreditTerms { get; }
        DocumentAction InvoiceDelivery { get; set; }
        int? TaxCodeId { get; set; }
        int? FreightTaxCodeId { get; set; }
        bool UseCustomerTaxCode { get; set; }
        IMutableAmount CreditLimit { get; }
        int? PriceLevelId { get; set; }
        int? IncomeAccountId { get; set; }
        InvoiceLayoutType InvoiceLayout { get; set; }
        IABN ABN { get; }
        string NZBNNumber { get; set; }
        string TaxIdNumber { get; set; }
        int? SaleCommentId { get; set; }
        int? SalesPersonId { get; set; }
        int? ShippingMethodId { get; set; }
        double VolumeDiscountRate { get; set; }
        string PrintedForm { get; set; }
        string Memo { get; set; }
    }

    /// <summary>The tax codes a supplier's purchases take by default.</summary>
    public interface ISupplierBuyingDetails
    {
        ICreditTerms CreditTerms { get; }
        DocumentAction PurchaseDelivery { get; set; }
        string Memo { get; set; }
        int? TaxCodeId { get; set; }
        int? FreightTaxCodeId { get; set; }
    }

    public interface IBuyingDetails : ISupplierBuyingDetails
    {
        string Memo { get; set; }
        bool UseSupplierTaxCode { get; set; }
        IMutableAmount CreditLimit { get; }
        PurchaseLayoutType PurchaseLayout { get; set; }
        int? ExpenseAccountId { get; set; }
        int? PurchaseCommentId { get; set; }
        DocumentAction PurchaseDelivery { get; set; }
        IMutableAmount CostPerHour { get; }
        ICreditTerms CreditTerms { get; }
        IABN ABN { get; }
        string TaxIdNumber { get; set; }
        int? ShippingMethodId { get; set; }
        string PrintedForm { get; set; }
        double VolumeDiscountRate { get; set; }
        bool TaxablePaymentsReporting { get; set; }
    }

    public interface ICustomer : ICard
    {
        ICardPaymentDetails PaymentDetails { get; }
        ISellingDetails SellingDetails { get; }
    }

    public interface ISupplier : ICard
    {
        IBuyingDetails BuyingDetails { get; }
        ISupplierPaymentDetails PaymentDetails { get; }
        ICardPaymentDetails RefundDetails { get; }
    }

    /// <summary>How a customer pays: the payment method and its details.</summary>
    public interface ICardPaymentDetails : IPaymentDetails
    {
        string CardName { get; set; }
        string CardNumber { get; set; }
        string AuthorisationCode { get; set; }
    }

    /// <summary>How a payment is made from a bank account or by cheque.</summary>
    public interface IBankPaymentDetails : IPaymentDetails
    {
        string BankNumber { get; set; }
        string AccountNumber { get; set; }
        string AccountName { get; set; }
        string ChequeNumber { get; set; }
    }

    /// <summary>Payment details as the business layer keeps them: a card's and a bank account's details both, the payment method saying which apply.</summary>
    public interface IPaymentMethodDetails : ICardPaymentDetails, IBankPaymentDetails
    {
        string Notes { get; set; }
        string BankNumber { get; set; }
        string AccountNumber { get; set; }
        string AccountName { get; set; }
    }

    /// <summary>The tax a line carries.</summary>
    public interface ICashPaymentEventLine : VALNEVIK.Huxley.API.Entities.Lines.ICashPaymentEventLineBase
    {
    }

    public interface ICashReceiptEventLine : VALNEVIK.Huxley.API.Entities.Lines.ICashReceiptEventLineBase
    {
    }

    /// <summary>Money received into an account (receive money).</summary>
    public partial interface ICashReceiptEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        int? AccountId { get; set; }
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        string Memo { get; set; }
        IMutableAmount Amount { get; }
        ICardPaymentDetails PaymentBankingDetails { get; set; }
        IDictionary<string, PropertyObject> Properties { get; }
        IList<VALNEVIK.Huxley.API.Entities.Lines.ICashReceiptEventLineBase> Lines { get; }
        int? CustomerPaymentId { get; set; }
        int? LinkedRefundId { get; set; }
        bool ReceiptAlreadyPrinted { get; set; }
        bool ReceiptAlreadyEmailed { get; set; }
    }

    public interface ISupplierPaymentDetails
    {
        IBankingDetails BankDetails { get; set; }
        DocumentAction RemittanceMethod { get; set; }
        string Email { get; set; }
    }

    public interface IEmployee : ICard
    {
        PayMethod PaymentMethod { get; set; }
        IDictionary<int, IEmployeePayAllocation> PayAllocations { get; }
    }

    /// <summary>One share of the pay an employee's card keeps (cash, bank or cheque).</summary>
    public interface IEmployeePayAllocation : IPayAllocation
    {
    }

    /// <summary>One share of an employee's pay: to which bank account, and how much (a percentage or a fixed amount).</summary>
    public interface IPayAllocation
    {
        IBankingDetails BankingDetails { get; set; }
        AllocationType AllocationType { get; set; }
        decimal AllocationAmount { get; set; }
    }

    public enum CardType
    {
        Customer,
        Supplier,
        Employee,
        Personal,
        SalesPerson = Employee,
        PersonalCard = Personal
    }

    public enum PayMethod
    {
        Cash,
        Cheque,
        DirectDeposit,
        Undefined,
        ElectronicPayment = DirectDeposit,
        Electronic = DirectDeposit,
        Unknown = Undefined
    }

    public enum AllocationType
    {
        Percentage,
        FixedAmount,
        Percent = Percentage,
        Money = FixedAmount,
        Amount = FixedAmount
    }

    public enum PaymentMethodEmployee
    {
        Cash,
        Cheque,
        ElectronicPayment
    }

    /// <summary>An event that moves money out of an account to a card: spend money, pay bill, pay employee, pay liability.</summary>
    /// <summary>A transaction of the company's books: its number and the date it occurred.</summary>
    /// <summary>A document of the business (a sale, an order, a payment): its number, date and memo, and the properties the screens keep on it.</summary>
    public interface IBusinessDocument : IAggregateRoot
    {
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        IDictionary<string, PropertyObject> Properties { get; }
    }

    public interface IBaseTransferEvent : IBusinessDocument
    {
        int? AccountId { get; set; }
        int? CardId { get; set; }
        string Memo { get; set; }
    }

    public partial interface ICashPaymentEvent : IBaseTransferEvent, IForeignCurrencyDetails
    {
        DocumentAction DocumentActionIntended { get; set; }
        Guid UID { get; set; }
        int? CategoryId { get; set; }
        string Address { get; set; }
        IDictionary<string, PropertyObject> Properties { get; }
        string EventId { get; set; }
        string Text01 { get; set; }
        string Text02 { get; set; }
        string Text03 { get; set; }
        IMutableAmount Amount { get; }
        bool ChequeAlreadyPrinted { get; set; }
        bool? IsElectronicallyProcessed { get; set; }
        IList<ICashPaymentEventLineBase> Lines { get; }
        int? CustomerPaymentId { get; set; }
        int? LinkedRefundId { get; set; }
    }

    public partial interface IPayBillEvent : IBaseTransferEvent, IForeignCurrencyDetails
    {
        bool ChequeAlreadyPrinted { get; set; }
        string EventId { get; set; }
        int? CategoryId { get; set; }
        string Address { get; set; }
        DocumentAction DocumentActionIntended { get; set; }
        IList<IPayBillEventLine> Lines { get; }
        string Text01 { get; set; }
        string Text02 { get; set; }
        string Text03 { get; set; }
        bool? IsElectronicallyProcessed { get; set; }
    }

    public interface IPayBillEventLine : IBusinessObject
    {
        int? PurchaseEventId { get; set; }
        int? AccountId { get; set; }
        string Description { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
    }

    public partial interface IReceivePaymentEvent : IAggregateRoot, IBusinessDocument
    {
        int? AccountId { get; set; }
        int? CardId { get; set; }
        string Memo { get; set; }
        DateTime DateOccurred { get; set; }
        IList<IReceivePaymentEventLine> Lines { get; }
        string EventId { get; set; }
        int? CategoryId { get; set; }
        IPaymentDetails PaymentBankingDetails { get; set; }
        int? ForeignCurrencyId { get; set; }
        string ForeignCurrencyCode { get; set; }
        decimal? CurrencyExchangeRate { get; set; }
        TransactionSourceOption? PaymentSource { get; set; }
        bool ReceiptAlreadyPrinted { get; set; }
        bool ReceiptAlreadyEmailed { get; set; }
    }

    public interface IReceivePaymentEventLine : IBusinessObject
    {
        int? SaleEventId { get; set; }
        int? AccountId { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
    }

    /// <summary>Money moved from one account to another.</summary>
    public interface ITransferMoneyEvent : IAggregateRoot
    {
        string EventId { get; set; }
        int? FromAccountId { get; set; }
        int? ToAccountId { get; set; }
        decimal Amount { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
    }

    public interface IEmployeePaymentEvent : IBaseTransferEvent
    {
        string EventId { get; set; }
        Guid? PayRunId { get; set; }
        EtpCodeType? EtpReason { get; set; }
        PaymentMethodEmployee PaymentMethod { get; set; }
        IDictionary<int, IPayAllocation> EmployeePaymentEventAllocations { get; }
        bool? IsElectronicallyProcessed { get; set; }
        IList<IEmployeePaymentEventLine> Lines { get; }
    }

    /// <summary>What a pay paid under one payroll category.</summary>
    public interface IEmployeePaymentEventLine : IBusinessObject
    {
        int PayrollCategoryId { get; set; }
        IMutableAmount Amount { get; }
    }

    public interface IPayLiabilityEvent : IBaseTransferEvent
    {
        string Text01 { get; set; }
        bool? IsElectronicallyProcessed { get; set; }
        IList<IPayLiabilityEventLine> Lines { get; }
    }

    /// <summary>A line of a pay liability: what one payroll category withheld over the employee payments it pays.</summary>
    public interface IPayLiabilityEventLine
    {
        int PayrollCategoryId { get; set; }
        IEnumerable<IEmployeePaymentEvent> EmployeePayments { get; set; }
    }

    public interface IPayLiabilityEventDeductionLine : IPayLiabilityEventLine { }
    public interface IPayLiabilityEventExpenseLine : IPayLiabilityEventLine { }
    public interface IPayLiabilityEventTaxLine : IPayLiabilityEventLine { }

    public interface IPayLiabilityEventSuperannuationLine : IPayLiabilityEventLine
    {
        int CardId { get; set; }
    }

    public interface IPayLiabilityEventSuperannuationDeductionAfterTaxLine : IPayLiabilityEventSuperannuationLine { }
    public interface IPayLiabilityEventSuperannuationDeductionBeforeTaxLine : IPayLiabilityEventSuperannuationLine { }
    public interface IPayLiabilityEventSuperannuationExpenseLine : IPayLiabilityEventSuperannuationLine { }

    public interface IJournalTransaction : IAggregateRoot
    {
        int EventId { get; set; }
        string EventIdentifier { get; set; }
        DateTime? DateOccurred { get; set; }
        IList<IJournalLine> JournalLines { get; }
        string Memo { get; set; }
        SourceJournalType SourceJournalType { get; set; }
    }

    [ImportExport(ImportExportAttributeName.Item_Number, "ItemNumber", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.Item_Name, "ItemName")]
    [ImportExport(ImportExportAttributeName.Item_Buy, "IsPurchased")]
    [ImportExport(ImportExportAttributeName.Item_Sell, "IsSold")]
    [ImportExport(ImportExportAttributeName.Item_Inventory, "IsInventoried")]
    [ImportExport(ImportExportAttributeName.Item_AssetAccount, "AssetAccountId")]
    [ImportExport(ImportExportAttributeName.Item_IncomeAccount, "IncomeAccountId")]
    [ImportExport(ImportExportAttributeName.Item_ExpenseAccount, "CostOfSalesAccountId")]
    [ImportExport(ImportExportAttributeName.Item_Description, "ItemDescription")]
    [ImportExport(ImportExportAttributeName.Item_UseDescription, "UseItemDescriptionOnSalesPurchases")]
    [ImportExport(ImportExportAttributeName.Item_BuyingUnit, "BuyingUnitOfMeasure")]
    [ImportExport(ImportExportAttributeName.Item_ItemsPerBuyingUnit, "NumberItemsPerBuyingUnit")]
    [ImportExport(ImportExportAttributeName.Item_ReorderQuantity, "DefaultReorderQuantity")]
    [ImportExport(ImportExportAttributeName.Item_AlertLevel, "RestockingAlertLevel")]
    [ImportExport(ImportExportAttributeName.Item_StandardCost, "StandardCost")]
    [ImportExport(ImportExportAttributeName.Item_BuyTaxCode, "BuyTaxCodeId")]
    [ImportExport(ImportExportAttributeName.Item_SellingPrice, "BaseSellingPrice")]
    [ImportExport(ImportExportAttributeName.Item_SellingUnit, "SellingUnitOfMeasure")]
    [ImportExport(ImportExportAttributeName.Item_ItemsPerSellingUnit, "NumberItemsPerSellingUnit")]
    [ImportExport(ImportExportAttributeName.Item_SellTaxCode, "SellTaxCodeId")]
    [ImportExport(ImportExportAttributeName.Item_InclusiveTax, "IsInclusive")]
    [ImportExport(ImportExportAttributeName.Item_CalcSalesTaxOn, "CalcSalesTaxOn")]
    [ImportExport(ImportExportAttributeName.Item_Inactive, "IsInactive")]
    [ImportExport(ImportExportAttributeName.Item_Supplier, "SupplierId")]
    [ImportExport(ImportExportAttributeName.Item_SupplierItemNumber, "SupplierItemNumber")]
    [ImportExport(ImportExportAttributeName.Item_QuantityBreak1, "QuantityBreak1")]
    [ImportExport(ImportExportAttributeName.Item_QuantityBreak2, "QuantityBreak2")]
    [ImportExport(ImportExportAttributeName.Item_QuantityBreak3, "QuantityBreak3")]
    [ImportExport(ImportExportAttributeName.Item_QuantityBreak4, "QuantityBreak4")]
    [ImportExport(ImportExportAttributeName.Item_QuantityBreak5, "QuantityBreak5")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak1, "PriceLevelABreak1")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak2, "PriceLevelABreak2")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak3, "PriceLevelABreak3")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak4, "PriceLevelABreak4")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak5, "PriceLevelABreak5")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak1, "PriceLevelBBreak1")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak2, "PriceLevelBBreak2")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak3, "PriceLevelBBreak3")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak4, "PriceLevelBBreak4")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak5, "PriceLevelBBreak5")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak1, "PriceLevelCBreak1")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak2, "PriceLevelCBreak2")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak3, "PriceLevelCBreak3")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak4, "PriceLevelCBreak4")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak5, "PriceLevelCBreak5")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak1, "PriceLevelDBreak1")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak2, "PriceLevelDBreak2")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak3, "PriceLevelDBreak3")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak4, "PriceLevelDBreak4")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak5, "PriceLevelDBreak5")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak1, "PriceLevelEBreak1")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak2, "PriceLevelEBreak2")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak3, "PriceLevelEBreak3")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak4, "PriceLevelEBreak4")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak5, "PriceLevelEBreak5")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak1, "PriceLevelFBreak1")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak2, "PriceLevelFBreak2")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak3, "PriceLevelFBreak3")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak4, "PriceLevelFBreak4")]
    [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak5, "PriceLevelFBreak5")]
    public interface IItem : IAggregateRoot
    {
        string ItemNumber { get; set; }
        string ItemName { get; set; }
        string ItemDescription { get; set; }
        bool UseItemDescriptionOnSalesPurchases { get; set; }
        bool IsInactive { get; set; }
        IPurchasedItem PurchasedItem { get; set; }
        int? SellAcctId { get; set; }
        int? ExpenseAccountId { get; set; }
        int? CostOfSalesAccountId { get; set; }
        int? AssetAccountId { get; set; }
        IList<IItemCustomFieldValue> CustomFieldValues { get; }
        int? IncomeAccountId { get; set; }
        ISoldItem SoldItem { get; set; }
        bool IsPurchased { get; set; }
        bool IsSold { get; set; }
        IList<int> CustomListValues { get; }
        bool IsInventoried { get; set; }
        IInventoriedItem InventoriedItem { get; }
        int? InventoriedAcctId { get; set; }
        int? BuyAcctId { get; set; }
    }

    public interface IJobBalance : IBusinessObject
    {
        int JobId { get; set; }
        int AccountId { get; set; }
        decimal OpeningBalance { get; set; }
    }

    public interface IJournalLine : IBusinessObject
    {
        int? JobId { get; set; }
        int? AccountId { get; set; }
        bool IsCredit { get; set; }
        bool Cleared { get; set; }
        IMutableAmount Amount { get; }
    }

    /// <summary>One line of a journal transaction, as the reconciling screens list it.</summary>
    public interface IJournalTransactionLine
    {
        IJournalTransaction Transaction { get; }
        int LineNumber { get; }
    }

    public interface ICompanyProperty : IBusinessObject
    {
        string Name { get; set; }
    }

    public interface ICompanyPropertyString : ICompanyProperty
    {
        string Value { get; set; }
    }

    public interface ICompanyPropertyInt : ICompanyProperty
    {
        int? Value { get; set; }
    }

    public interface ICompanyPropertyBool : ICompanyProperty
    {
        bool? Value { get; set; }
    }

    /// <summary>The company properties that the product knows by name.</summary>
    public enum KnownCompanyProperty
    {
        STPPhase2Setting,
        RequiresStpAlignment
    }

    /// <summary>A pay run: the period it pays and the employees it pays (one, or those its filter selects).</summary>
    public interface IPayRun : IAggregateRoot
    {
        DateTime PaymentDate { get; set; }
        decimal StandardPayPeriod { get; set; }
        decimal LeaveInAdvancePeriod { get; set; }
        DateTime PayPeriodStart { get; set; }
        DateTime PayPeriodEnd { get; set; }
        int? EmployeeId { get; set; }
        IProcessPayrollEmployeeFilter Filter { get; set; }
        IList<ITimesheetSelectionLine> Lines { get; }
    }

    public interface IProcessPayrollEmployeeFilter
    {
        int Basis { get; set; }
        int Status { get; set; }
        string Identifiers { get; set; }
        IList<IPayRunEmployeeClassification> EmploymentClassifications { get; }
        IList<IPayRunCustomListValue> CustomListValues { get; }
    }

    public interface IPayRunEmployeeClassification
    {
        int EmploymentClassificationId { get; set; }
    }

    public interface IPayRunCustomListValue
    {
        int CustomListValueId { get; set; }
    }

    /// <summary>Whether an employee's timesheet of a day is paid in the pay run.</summary>
    public interface ITimesheetSelectionLine
    {
        int EmployeeId { get; set; }
        DateTime Date { get; set; }
        bool IsChecked { get; set; }
    }

    /// <summary>The business layer's account: it is an account of every kind (bank, expense ...) the contracts name.</summary>
    public interface IIntAccount : Account.Bank.IBank, Account.Expense.IExpense
    {
    }

    public interface IAccountBalance : IBusinessObject, IRowVersion
    {
        int AccountId { get; set; }
        IMutableAmount CurrentBalance { get; }
    }

    public interface IUserPropertyString : IUserProperty
    {
        string Value { get; set; }
    }

    public interface IPersonal : ICard
    {
    }

    public interface IPaymentMethod : IAggregateRoot
    {
        PaymentType Type { get; set; }
        string Description { get; set; }
    }

    /// <summary>The kind of a payment method, which says which payment details it takes.</summary>
    public enum PaymentType
    {
        Other,
        Cash,
        Cheque,
        CreditCard,
        DirectDebit,
        Eftpos,
        GiftCard,
        Giro,
        Visa,
        Master,
        Bank,
        Card,
        DebitCard,
        ChequeOrMoneyOrder = Cheque
    }

    public interface ICurrency : IAggregateRoot
    {
        decimal ManualExchangeRate { get; set; }
        string Code { get; set; }
    }

    public interface ICompany : IBusinessObject
    {
        string CompanyName { get; set; }
        string TradingName { get; set; }
        string Address { get; set; }
        string Email { get; set; }
        string PhoneNumber { get; set; }
        string Website { get; set; }
        string ABN { get; set; }
        string ABNBranch { get; set; }
        string SalesTaxNO { get; set; }
    }

    public interface ICompanySettings : IBusinessObject
    {
        string CurrencyFormatCode { get; set; }
    }

    /// <summary>How the company file's own currency is written.</summary>
    public interface ICurrencyFormat
    {
        string CurrencyName { get; set; }
        string CurrencyCode { get; set; }
    }

    public interface IIntCompanySettings : ICompanySettings
    {
        ICurrencyFormat LocalCurrencyFormat { get; }
        int? DefaultCustomerAccountRecordId { get; set; }
        int DefaultSaleLayout { get; set; }
        int DefaultPurchaseLayout { get; set; }
        DateTime? PurgeDate { get; set; }
        DateTime? PurgeSalesDate { get; set; }
        DateTime? PurgeSaleDetailsDate { get; set; }
        DateTime? PurgePurchasesDate { get; set; }
        DateTime? PurgePurchaseDetailsDate { get; set; }
    }

    public interface ICompanyPreferences : IBusinessObject
    {
        bool SeparateSalesIdentifiers { get; set; }
        bool UseAlphaAccountIdentifier { get; set; }
        bool IsStpRegistered { get; set; }
    }

    public interface IIntCompanyPreferences : ICompanyPreferences
    {
        string EInvoiceAPPInfo { get; set; }
        bool AutoApproveBankFeedMatches { get; set; }
        bool AutoAllocateBankFeedInvoiceBill { get; set; }
        bool UseTimesheets { get; set; }
        DayOfWeek UseTimesheetsWeekStarts { get; set; }
        int? DefaultCustomerTaxStatusTaxCodeId { get; set; }
        int? DefaultCustomerFreightTaxCodeId { get; set; }
        bool CustomerUseCardTaxCode { get; set; }
        decimal DefaultCreditLimitCustomer { get; set; }
        int? DefaultCustomerPriceLevelId { get; set; }
        int DefaultSupplierTaxStatusTaxCodeId { get; set; }
        decimal DefaultCreditLimitSupplier { get; set; }
        bool VendorUseCardTaxCode { get; set; }
        int? DefaultSupplierFreightTaxCodeId { get; set; }
        bool UseMultiCurrency { get; set; }
        bool AllowNegativeInventory { get; set; }
        PreferencesUseTimesheetsAction UseTimesheetsAction { get; set; }
        bool WarnDuplicatePO { get; set; }
        PreferencesWarnForDuplicateOnPurchasesAction DuplicatePurchaseWarningType { get; set; }
        PreferencesWarnForDuplicateOnSaleAction DuplicateSaleWarningType { get; set; }
        bool GroupUndepositedFunds { get; set; }
        bool WarnDuplicateInvoice { get; set; }
        bool TrackCategories { get; set; }
        PreferencesUseCategoryTrackingAction RequireCategory { get; set; }
        bool WarnTransactionNoJobAssigned { get; set; }
        bool LockPeriods { get; set; }
        DateTime? LockDate { get; set; }
        ICompanySendEmailProfile DefaultSendEmailProfile { get; set; }
        bool PrintOnlinePaymentInvoicePdfAppendix { get; set; }
        bool PrintPaymentSchedulesOnInvoicePdf { get; set; }
        bool UseLiveCurrencyRates { get; set; }
        bool UseSmallBusinessEntityConcessions { get; set; }
        DateTime? SmallBusinessEntityConcessionDate { get; set; }
        string DefaultSaleInvoiceEmailSubject { get; set; }
        string DefaultSaleInvoiceEmailBody { get; set; }
        string DefaultSaleOrderEmailSubject { get; set; }
        string DefaultSaleOrderEmailBody { get; set; }
        string DefaultSaleQuoteEmailSubject { get; set; }
        string DefaultSaleQuoteEmailBody { get; set; }
        string DefaultStatementEmailSubject { get; set; }
        string DefaultStatementEmailBody { get; set; }
        string DefaultReceiptEmailSubject { get; set; }
        string DefaultReceiptEmailBody { get; set; }
    }

    /// <summary>What a transaction without a category gets when categories are tracked.</summary>
    public enum PreferencesUseCategoryTrackingAction
    {
        Optional,
        Warning,
        Error,
        Mandatory = Error,
        Always = Error,
        AskDuringTransaction = Warning,
        Enabled = Error,
        NoError = Optional,
        Banking_PayBills_Sales = Error
    }

    public interface ICompanySendEmailProfile : IBusinessObject
    {
    }

    public interface ICompanyDefaultForm : IBusinessObject
    {
    }

    public interface IAccountingProperties : IBusinessObject
    {
        DateTime ConvertDate { get; set; }
        int CurrentFiscalYear { get; set; }
        int LastFiscalMonth { get; set; }
        int NumberPeriods { get; set; }
        DateTime StartOfFinancialYear { get; set; }
    }

    public interface IDefaultAccountSetting : IBusinessObject
    {
        DefaultAccountSettingType SettingType { get; set; }
        int? AccountId { get; set; }
    }

    public interface IUserPreferences : IBusinessObject
    {
        bool DefaultChequeAlreadyPrinted { get; set; }
        bool SearchAccountsByName { get; set; }
        bool IncludeItemsonTimeBillingInvoices { get; set; }
    }

    public interface IUserProperty : IBusinessObject
    {
        string Name { get; set; }
        int UserId { get; set; }
        string Value { get; set; }
    }

    public interface IUserPropertyBool : IUserProperty
    {
        bool? Value { get; set; }
    }

    public interface IUserPropertyInt : IUserProperty
    {
        int? Value { get; set; }
    }

    public interface ICategory : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
    }

    public interface IComment : IAggregateRoot
    {
        string Title { get; set; }
        string Description { get; set; }
    }

    public interface ICustomList : IAggregateRoot
    {
        CustomListType Type { get; set; }
        int Index { get; set; }
        int ListIndex { get; set; }
    }

    public enum CustomListType
    {
        Employees,
        SuperannuationContributionTypes,
        Customer,
        Supplier,
        Employee,
        Personal,
        Invalid,
        Inventory,
        Card,
        Sale,
        Project,
        CARD,
        DeliveryMethod,
        Item
    }

    public interface ICustomField : IAggregateRoot
    {
    }

    [ImportExport(ImportExportAttributeName.CustomListValue_Value, "Value", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.CustomListValue_Type, "Type", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.CustomListValue_ListIndex, "ListIndex", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.CustomListValue_UpdateName, "UpdateName", CanExport = false)]
    public interface ICustomListValue : IAggregateRoot
    {
        int CustomListId { get; set; }
        string Value { get; set; }
    }

    public interface IPriceLevel : IAggregateRoot
    {
    }

    [ImportExport(ImportExportAttributeName.Job_Number, "Identifier", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.Job_Name, "Name")]
    [ImportExport(ImportExportAttributeName.Job_Header, "IsHeader")]
    [ImportExport(ImportExportAttributeName.Job_SubJobOf, "ParentJobId")]
    [ImportExport(ImportExportAttributeName.Job_Inactive, "IsInActive")]
    [ImportExport(ImportExportAttributeName.Job_Description, "Description")]
    [ImportExport(ImportExportAttributeName.Job_Contact, "Contact")]
    [ImportExport(ImportExportAttributeName.Job_PercentCompleted, "PercentCompleted")]
    [ImportExport(ImportExportAttributeName.Job_StartDate, "StartDate")]
    [ImportExport(ImportExportAttributeName.Job_FinishDate, "EndDate")]
    [ImportExport(ImportExportAttributeName.Job_Manager, "Manager")]
    [ImportExport(ImportExportAttributeName.Job_LinkedCustomer, "CustomerCardId")]
    [ImportExport(ImportExportAttributeName.Job_TrackReimbursables, "IsTrackingReimbursements")]
    public interface IJob : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string Contact { get; set; }
        string Manager { get; set; }
        int? ParentJobId { get; set; }
        int? CustomerCardId { get; set; }
        decimal PercentCompleted { get; set; }
        DateTime? StartDate { get; set; }
        DateTime? EndDate { get; set; }
        bool IsHeader { get; set; }
        bool IsVisible { get; set; }
        bool IsTrackingReimbursements { get; set; }
        decimal CachedTotalBudget { get; set; }
        IList<IJob> Children { get; }
    }

    public interface ILocation : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
        bool IsVisible { get; set; }
        bool CanSell { get; set; }
    }

    public interface IReferralSource : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface IShippingMethod : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface ITag : IAggregateRoot
    {
        bool IsSystem { get; set; }
    }

    public interface IIdentifierSequence : IAggregateRoot
    {
    }

    /// <summary>What a schedule does when it falls due (create a transaction from a template, or prompt the user to).</summary>
    public interface IAction : IAggregateRoot
    {
    }

    public interface ISchedule : IAggregateRoot
    {
        List<int> Actions { get; }
        string Name { get; set; }
        DateTime? NextDue { get; set; }
    }

    public interface IPeriodicSchedule : ISchedule
    {
    }

    public interface ISubPeriodicSchedule : IPeriodicSchedule
    {
    }

    public interface ICashPaymentEventTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
    }
    public interface ICashReceiptEventTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
    }
    public interface IGeneralAccountingEventTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
        bool IsCollected { get; set; }
    }
    public interface ITransferMoneyEventTemplate : IAggregateRoot
    {
        bool SaveChanges { get; set; }
    }
    public interface ISaleEventTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
        int? CardId { get; set; }
    }
    public interface ISaleOrderTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
        int? CardId { get; set; }
    }
    public interface ISaleQuoteTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
        int? CardId { get; set; }
    }
    public interface IPurchaseEventTemplate : IAggregateRoot
    {
        int? CardId { get; set; }
        bool? SaveChanges { get; set; }
    }
    public interface IPurchaseOrderTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
        int? CardId { get; set; }
    }
    public interface IPurchaseQuoteTemplate : IAggregateRoot
    {
        bool? SaveChanges { get; set; }
        int? CardId { get; set; }
    }

    public interface ICreateCashPaymentEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateCashReceiptEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateGeneralAccountingEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateTransferMoneyFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateSaleEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateSaleOrderFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateSaleQuoteFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreatePurchaseEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreatePurchaseOrderFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreatePurchaseQuoteFromTemplateAction : ICreateFromTemplateAction { }
    // A "prompt me" action is the create action of its kind that asks the user first (a schedule's action is loaded and deleted as its create action).
    public interface IPromptUserToCreateCashPaymentEventFromTemplateAction : ICreateCashPaymentEventFromTemplateAction { }
    public interface IPromptUserToCreateCashReceiptEventFromTemplateAction : ICreateCashReceiptEventFromTemplateAction { }
    public interface IPromptUserToCreateGeneralAccountingEventFromTemplateAction : ICreateGeneralAccountingEventFromTemplateAction { }
    public interface IPromptUserToCreateTransferMoneyFromTemplateAction : ICreateTransferMoneyFromTemplateAction { }
    public interface IPromptUserToCreateSaleEventFromTemplateAction : ICreateSaleEventFromTemplateAction { }
    public interface IPromptUserToCreateSaleOrderFromTemplateAction : ICreateSaleOrderFromTemplateAction { }
    public interface IPromptUserToCreateSaleQuoteFromTemplateAction : ICreateSaleQuoteFromTemplateAction { }
    public interface IPromptUserToCreatePurchaseEventFromTemplateAction : ICreatePurchaseEventFromTemplateAction { }
    public interface IPromptUserToCreatePurchaseOrderFromTemplateAction : ICreatePurchaseOrderFromTemplateAction { }
    public interface IPromptUserToCreatePurchaseQuoteFromTemplateAction : ICreatePurchaseQuoteFromTemplateAction { }

    public interface ISaleQuote : IAggregateRoot
    {
        int? CategoryId { get; set; }
        DocumentAction DocumentActionIntended { get; set; }
        IList<ISaleQuoteFinancialLine> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        string Memo { get; set; }
        string Address { get; set; }
        string Comment { get; set; }
        ICreditTerms CreditTerms { get; }
        string EventId { get; set; }
        DateTime DueDate { get; set; }
        int? CardId { get; set; }
        DateTime DateOccurred { get; set; }
        string ReferenceForCard { get; set; }
        bool IsForeignSale { get; set; }
        string ForeignCurrencyCode { get; set; }
        IMutableAmount Amount { get; }
        IMutableAmount EffectiveTaxAmount { get; }
        IMutableAmount AmountForeign { get; }
        decimal EffectiveTaxAmountForeign { get; set; }
        int? ActivitySlipTransactionId { get; set; }
        Guid? LifecycleUID { get; set; }
        Guid? UID { get; set; }
    }

    public interface ISaleOrder : IAggregateRoot, IBusinessDocument
    {
        int? CategoryId { get; set; }
        DocumentAction DocumentActionIntended { get; set; }
        IList<ISaleOrderFinancialLine> Lines { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        string Memo { get; set; }
        string Address { get; set; }
        string Comment { get; set; }
        ICreditTerms CreditTerms { get; }
        IMutableAmount Amount { get; }
        IMutableAmount EffectiveTaxAmount { get; }
        IMutableAmount PaidToDate { get; }
        decimal? AmountForeign { get; set; }
        decimal EffectiveTaxAmountForeign { get; set; }
        decimal PaidToDateForeign { get; set; }
        string EventId { get; set; }
        DateTime? PromisedDate { get; set; }
        int? CardId { get; set; }
        DateTime DateOccurred { get; set; }
        string ReferenceForCard { get; set; }
        bool IsForeignSale { get; set; }
        string ForeignCurrencyCode { get; set; }
        decimal GetBalanceDue();
        decimal GetForeignBalanceDue();
        int? ActivitySlipTransactionId { get; set; }
        decimal? CurrencyExchangeRate { get; set; }
        int? ForeignCurrencyId { get; set; }
        Guid? LifecycleUID { get; set; }
        Guid? UID { get; set; }
        SaleOrderStatus Status { get; set; }
        int? SourceTemplateId { get; set; }
        int? BackOrderedEventId { get; set; }
    }

    public partial interface ISaleEvent : IAggregateRoot, IBusinessDocument
    {
        bool CanApplySurcharge { get; set; }
        DocumentAction DocumentActionIntended { get; set; }
        string Memo { get; set; }
        string Address { get; set; }
        int? ReferralSourceId { get; set; }
        int? SalesPersonId { get; set; }
        int? ShippingMethodId { get; set; }
        DateTime? PromisedDate { get; set; }
        string EventId { get; set; }
        IMutableAmount Amount { get; }
        IMutableAmount EffectiveTaxAmount { get; }
        IMutableAmount PaidToDate { get; }
        decimal? AmountForeign { get; set; }
        decimal EffectiveTaxAmountForeign { get; set; }
        decimal PaidToDateForeign { get; set; }
        Guid? UID { get; set; }
        DateTime DueDate { get; set; }
        int? OnlinePaymentMethod { get; set; }
        bool? CanApplyBPay { get; set; }
        IList<IInvoicePaymentSchedule> PaymentSchedules { get; }
        decimal GetBalanceDue();
        int? CardId { get; set; }
        DateTime DateOccurred { get; set; }
        string ReferenceForCard { get; set; }
        bool IsForeignSale { get; set; }
        string ForeignCurrencyCode { get; set; }
        string Comment { get; set; }
        IMutableAmount AllocatedAmount { get; }
        ICreditTerms CreditTerms { get; }
        IDictionary<string, PropertyObject> Properties { get; }
        IList<ISaleEventLineBase> Lines { get; }
        IList<EInvoiceEvent> EInvoiceEvents { get; }
        decimal GetForeignBalanceDue();
        int? AccountId { get; set; }
        int? CategoryId { get; set; }
        int? ForeignCurrencyId { get; set; }
        decimal? CurrencyExchangeRate { get; set; }
        decimal AllocatedAmountForeign { get; set; }
        int? ConnectedBusinessEventId { get; set; }
        bool IsOpen { get; set; }
        int? MerchantFeeId { get; set; }
        decimal? MerchantFeeAmount { get; set; }
        int? SourceTemplateId { get; set; }
        int? ActivityTransactionId { get; set; }
        bool IsReversal { get; set; }
        Guid? LifecycleUID { get; set; }
        TransactionSourceOption? TransactionSource { get; set; }
    }

    public interface IInvoicePaymentSchedule : IBusinessObject
    {
        int InstallmentNumber { get; set; }
        string Description { get; set; }
        DateTime? DueDate { get; set; }
        InvoicePaymentScheduleStatus ScheduleStatus { get; set; }
        decimal ReceivableAmount { get; set; }
        decimal ReceivedAmount { get; set; }
    }

    public interface IJobBudget : IAggregateRoot
    {
    }

    /// <summary>The budget of an account for one month.</summary>
    public sealed class AccountBudgetKey : IEquatable<AccountBudgetKey>
    {
        public AccountBudgetKey(int accountId, int year, int month)
        {
            AccountId = accountId;
            Year = year;
            Month = month;
        }

        public int AccountId { get; private set; }
        public int Year { get; private set; }
        public int Month { get; private set; }

        public bool Equals(AccountBudgetKey other)
        {
            return other != null && other.AccountId == AccountId && other.Year == Year && other.Month == Month;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AccountBudgetKey);
        }

        public override int GetHashCode()
        {
            return (AccountId * 397 ^ Year) * 397 ^ Month;
        }
    }

    public interface IAccountBudget : IAggregateRoot
    {
        AccountBudgetKey Key { get; set; }
        decimal Amount { get; set; }
        bool IsBalanceSheet { get; set; }
        bool IsProfitAndLoss { get; set; }
    }

    /// <summary>Two cards to combine into one.</summary>
    public interface ICardPair : IDomainObject
    {
    }

    /// <summary>A document kept online and attached to a record (the In Tray), or received into the in tray.</summary>
    public interface IDocument
    {
        string Id { get; set; }
        string FileName { get; set; }
        string DocumentId { get; set; }
        DateTime? ReceivedOn { get; set; }
        IList<AttachmentRelationship> Relationships { get; set; }
        bool IsLandscape { get; set; }
        bool IsMultipage { get; set; }
        long? OriginalFileSize { get; set; }
        string ThumbnailUri { get; set; }
    }

    /// <summary>What the online document store answered to an upload.</summary>
    public interface IAttachmentUploadInfo
    {
        string DocumentId { get; set; }
        string ThumbnailUri { get; set; }
    }

    /// <summary>A document's link to the business event it was received for.</summary>
    public interface ILinkedDocument
    {
        Guid DocumentId { get; set; }
        IDocument Document { get; set; }
        int BusinessEventId { get; set; }
        string BusinessEventUid { get; set; }
        Guid BusinessEventLifecycleUid { get; set; }
        InTrayDocumentType DocType { get; set; }
    }

    public enum InTrayDocumentType
    {
        Incoming,
        Outgoing,
        Quote,
        Order,
        SaleInvoice
    }

    /// <summary>Where a document is uploaded to before the in tray takes it.</summary>
    public interface IInTrayDocumentUploadToS3Info
    {
    }

    /// <summary>The record a document is attached to: a key naming the kind of record and its value (the record's UID).</summary>
    public class AttachmentRelationship
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public enum EmploymentCategory
    {
        Permanent,
        Temporary
    }

    public enum Gender
    {
        NotSet,
        Male,
        Female
    }

    public enum SuperannuationType
    {
        Default,
        SelfManaged,
        AfterTax,
        BeforeTax,
        Expense
    }

    public interface IABN
    {
        string Number { get; set; }
        string Branch { get; set; }
    }

    public interface ICreditTerms : ITerm
    {
        TermsPaymentType? PaymentType { get; set; }
        int NumberOfDaysForDiscount { get; set; }
        int NumberOfDaysForBalanceDue { get; set; }
        double DiscountForEarlyPayment { get; set; }
        double ChargeForLatePayment { get; set; }
    }

    public enum AddressType
    {
        AddressMain = 1
    }

    /// <summary>A step in a sale's e-invoicing (sent, accepted, rejected), with the access point's status code.</summary>
    public class EInvoiceEvent
    {
        public DateTime DateOccurred { get; set; }
        public string APPDevKey { get; set; }
        public string StatusCode { get; set; }
    }

    public static class SaleEventExtensions
    {
        public static void AddEInvoiceEvent(this ISaleEvent saleEvent, EInvoiceEvent eInvoiceEvent)
        {
            saleEvent.EInvoiceEvents.Add(eInvoiceEvent);
        }
    }

    public enum StpEmploymentBasis
    {
        FullTime,
        PartTime,
        Casual
    }

    /// <summary>A value kept in a business event's properties (EventPropertyKeys name the ones this layer sets).</summary>
    [Serializable]
    public class PropertyObject
    {
        public PropertyObject(object value)
        {
            Value = value;
        }

        public object Value { get; set; }

        public static explicit operator bool(PropertyObject property)
        {
            return (bool)property.Value;
        }

        public bool ToBool()
        {
            return Value is bool && (bool)Value;
        }

        public int ToIntOrDefault()
        {
            return Value is int ? (int)Value : 0;
        }
    }

    public static class EventPropertyKeys
    {
        public const string IsTaxInclusiveOnScreen = "IsTaxInclusiveOnScreen";
        public const string CreatedByScreen = "CreatedByScreen";
    }

    public interface IInventoriedItem : IBusinessObject
    {
        int Id { get; set; }
        double MinimumLevelForReinventoryAlert { get; set; }
        int? DefaultSellLocationId { get; set; }
        int? DefaultReceiveLocationId { get; set; }
        IItemAutoBuild ItemAutoBuild { get; set; }
    }

    /// <summary>An account's activity and budget of one month.</summary>
    public interface IAccountRegister : IAggregateRoot
    {
        int AccountId { get; set; }
        int Year { get; set; }
        int Month { get; set; }
    }

    /// <summary>Names the register of an account for a month.</summary>
    public class AccountRegisterKey
    {
        public AccountRegisterKey(int accountId, int year, int month)
        {
            AccountId = accountId;
            Year = year;
            Month = month;
        }

        public int AccountId { get; private set; }
        public int Year { get; private set; }
        public int Month { get; private set; }
    }

    public interface IItemImage : IDomainObject
    {
    }

    /// <summary>An item's purchases and sales of one month.</summary>
    public interface IItemRegister : IAggregateRoot
    {
        int ItemId { get; set; }
        int Year { get; set; }
        int Month { get; set; }
        decimal? PurchaseUnits { get; set; }
        decimal? PurchaseAmount { get; set; }
        decimal? SoldUnits { get; set; }
        decimal? SoldAmount { get; set; }
        decimal? CostOfSales { get; set; }
    }

    /// <summary>Names the register of an item for a month.</summary>
    public class ItemRegisterKey
    {
        public ItemRegisterKey(int itemId, int year, int month)
        {
            ItemId = itemId;
            Year = year;
            Month = month;
        }

        public int ItemId { get; private set; }
        public int Year { get; private set; }
        public int Month { get; private set; }
    }

    /// <summary>Builds items from their components: one line a component, taken out of stock at its location.</summary>
    public interface IBuildItemEvent : IAggregateRoot
    {
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        IList<IBuildItemEventLine> Lines { get; }
    }

    [ImportExport(ImportExportAttributeName.InventoryAdjustment_EventId, "EventId")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Date, "DateOccurred")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_YearEndAdjustment, "IsYearEndAdjustment")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Memo, "Memo")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Category, "CategoryId")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_ItemNumber, "ItemId", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Location, "LocationId")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Quantity, "Quantity")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_UnitCost, "UnitAmount")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Amount, "Amount")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Account, "AccountId")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_Job, "JobId")]
    [ImportExport(ImportExportAttributeName.InventoryAdjustment_AllocationMemo, "Description")]
    public interface IInventoryAdjustmentEvent : IAggregateRoot
    {
        string EventId { get; set; }
        string Memo { get; set; }
        bool DateOccurredIs13Period { get; set; }
        DateTime DateOccurred { get; set; }
        int? CategoryId { get; set; }
        IList<IInventoryAdjustmentEventLine> Lines { get; }
    }

    public interface ISoldItem : IBusinessObject
    {
        decimal? BaseSellingPrice { get; set; }
        string SellingUnitOfMeasure { get; set; }
        int? SellTaxCodeId { get; set; }
        bool IsInclusive { get; set; }
        CalculateSalesTaxOn CalcSalesTaxOn { get; set; }
        int? TaxBasisPriceLevelId { get; set; }
        double? NumberItemsPerSellingUnit { get; set; }
        IList<ISoldItemPriceMatrixLine> PriceMatrix { get; }
    }

    public enum CalculateSalesTaxOn
    {
        Wholesale,
        Retail,
        PriceLevel
    }

    /// <summary>The price of a sold item at one price level from a quantity on.</summary>
    public interface ISoldItemPriceMatrixLine
    {
        int PriceLevelId { get; set; }
        double Quantity { get; set; }
        decimal PriceForQuantity { get; set; }
    }

    public interface IPurchasedItem : IBusinessObject
    {
        decimal LastPurchasedPrice { get; set; }
        string BuyingUnitOfMeasure { get; set; }
        int? BuyTaxCodeId { get; set; }
        double? DefaultReorderQuantity { get; set; }
        double? NumberItemsPerBuyingUnit { get; set; }
        double RestockingAlertLevel { get; set; }
        int? SupplierId { get; set; }
        string SupplierItemNumber { get; set; }
        decimal StandardCost { get; set; }
    }

    public interface IItemCustomFieldValue
    {
        int Index { get; set; }
        string Value { get; set; }
    }

    public enum SaleOrderStatus
    {
        Open,
        Closed
    }

    /// <summary>A payment's or refund's spend-money event as a total (the merchant fee taken with it).</summary>
    public interface ICashPaymentEventSummary : IEntity
    {
        decimal? Amount { get; set; }
        decimal? EffectiveTaxAmount { get; set; }
    }

    /// <summary>An item's build list: the components that go into one of it.</summary>
    public interface IItemAutoBuild
    {
        IList<IItemAutoBuildLine> ItemAutoBuildLine { get; }
    }

    /// <summary>A component of an item's build list: the item and how many of it go into one build.</summary>
    public interface IItemAutoBuildLine : IBusinessObject
    {
        int ItemId { get; set; }
        decimal Quantity { get; set; }
    }

    /// <summary>An item's stock at one location.</summary>
    public interface IInventoryPool : IEntity
    {
        int? LocationId { get; set; }
    }

    /// <summary>What a sale moved of an item's stock.</summary>
    public interface IInventoryTransaction : IEntity
    {
        int ItemId { get; set; }
        int InventoryPoolId { get; set; }
        double Quantity { get; set; }
    }

    public interface ICardImage : IDomainObject
    {
        global::System.Drawing.Image Image { get; set; }
    }

    /// <summary>A card's purchases or sales of one month.</summary>
    public interface ICardRegister : IAggregateRoot
    {
        int CardId { get; set; }
        int Year { get; set; }
        MonthsOfYear Month { get; set; }
    }

    /// <summary>Names the register of a card for a month.</summary>
    public class CardRegisterKey
    {
        public CardRegisterKey(int cardId, int year, MonthsOfYear month)
        {
            CardId = cardId;
            Year = year;
            Month = month;
        }

        public int CardId { get; private set; }
        public int Year { get; private set; }
        public MonthsOfYear Month { get; private set; }
    }

    public enum MonthsOfYear
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
