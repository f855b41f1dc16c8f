// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport): the import and export contracts
// (records, property mappings, settings, results, the import/export attribute that labels a field) this layer's import and export framework uses.
using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;

namespace VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport
{
    /// <summary>One line of a data file: its fields.</summary>
    public interface IRecord
    {
        IList<string> Fields { get; }
        int Count { get; }
    }

    /// <summary>Which column of the file holds which property (by its import/export label).</summary>
    [Serializable]
    public struct PropertyMapping
    {
        public int ColumnNumber { get; set; }
        public string Property { get; set; }
    }

    /// <summary>
    /// What an import does with a record that matches a stored one. Flags, so that a service states the modes it accepts. The modes up
    /// to Standard add every record; those above look the record up first, and ImportService updates, deletes or rejects the match in
    /// Update, Delete and Reject and leaves it alone in the others (a skip), adding the records that match nothing. A mode that updates
    /// what it finds (the tax code import's Full, the account import's Replace, the budget formatter's Overwrite, the contact log's
    /// EditOnly) is Update.
    /// </summary>
    [Flags]
    public enum DuplicateCheckMode
    {
        None = 0,
        Add = 0x1,
        CreateNew = 0x2,
        Standard = 0x4,
        StrictCreateNew = 0x8,
        Individual = 0x10,
        Update = 0x40,
        Full = Update,
        UpdateOnly = 0x80,
        Overwrite = Update,
        Replace = Update,
        Skip = 0x400,
        SkipDuplicate = 0x800,
        Reject = 0x1000,
        Delete = 0x8000,
        AllowDuplicate = 0x20000,
        OverwriteFile = 0x40000,
        ImportFileOnly = 0x80000,

        // Rejecting a duplicate, as the versions of the services name it (the service gives the rejection its own code).
        RejectWithCode = Reject,
        RejectDuplicate = Reject,
        Append = 0x200000,
        Error = Reject,
        UpdateDuplicates = Overwrite,
        Flexible = 0x1000000,

        // The card imports' modes, as each version of the card validation helpers names them. A card rule applies in one mode, or in
        // any (NoAction: the record that names no card): a duplicate is an error and the record is skipped (SkipRecord), updates the
        // card it names (UpdateDuplicate, ImportService's Update) or goes in as a new card (AddToDuplicate).
        NoAction = None,
        AllowDuplicatesWarning = NoAction,
        Disallow = NoAction,
        _________ = NoAction,
        SkipRecord = Error,
        DoNotAllowDuplicatesError = SkipRecord,
        AllowBoth = SkipRecord,
        ById = SkipRecord,
        NameOrCardIdAreUnique = SkipRecord,
        Fail = SkipRecord,
        UpdateDuplicate = Update,
        DoNotAllowDuplicatesWarningSameType = UpdateDuplicate,
        AllowName = UpdateDuplicate,
        ByName = UpdateDuplicate,
        CardIdIsUnique = UpdateDuplicate,
        Warning = UpdateDuplicate,
        UpdateMatchOrAdd = UpdateDuplicate,
        AddToDuplicate = Add,
        Unknown = AddToDuplicate,
        AllowId = AddToDuplicate,
        Never = AddToDuplicate,
        NameIsUnique = AddToDuplicate,
        DontCheck = AddToDuplicate,
        Ignore = AddToDuplicate,
        AddOnly = AddToDuplicate,

        // The contact log import: edit the log the file names, or add it where none is stored (EditAdd); edit only (EditOnly).
        EditAdd = Update,
        EditOnly = Update,
        IdNumber = 0x2000000,
        CardIdentifier = 0x4000000,
        ValuePair = 0x8000000,
        Warn = Update,
        SkipWithMessages = Skip,
        UpdateExisting = Update,
        AllowDuplicates = AllowDuplicate
    }

    /// <summary>The modes the sales imports accept together (reject or update a duplicate): no mode of their own, so not offered as one.</summary>
    public static class DuplicateCheckModeCombinations
    {
        extension(DuplicateCheckMode)
        {
            public static DuplicateCheckMode ImportMode => DuplicateCheckMode.Reject | DuplicateCheckMode.UpdateDuplicates;
            public static DuplicateCheckMode DepositCheckForMatchingFlag => DuplicateCheckMode.Reject | DuplicateCheckMode.UpdateDuplicates;
        }
    }

    /// <summary>How an import identifies the stored record a file record stands for.</summary>
    [Flags]
    public enum IdentifyBy
    {
        None = 0,
        Id = 0x1,
        Name = 0x2,
        NameId = 0x4,
        Code = 0x8,
        Identifier = 0x10,
        IdentifyByIdentifier = 0x20,
        DataId = 0x40,
        AllMatch = 0x80,
        AccountName = 0x100,
        Huxley = 0x200,
        InvoiceNumber = 0x400,
        BackOrderNumber = 0x800,
        OrderNumber = 0x1000,
        ActivityOrItemNumber = 0x8000,
        RecordId = 0x20000,
        CardId = 0x40000,
        CardIdThenNameThenRecordId = 0x80000,
        NameAndRecordId = Name,
        DataFileId = 0x200000,
        UserCompanyId = 0x400000,

        // A card's card ID and record ID, as each import names them (the sales imports' UID and Number, the card ID of their ContributionCode).
        UID = CardId,
        Number = RecordId,
        ContributionCode = CardId,

        // The third block of identifier rules of the card validation helpers, as each version names it (the supplier helper's Name).
        LinkedES = NameAndRecordId,
        UniqueCardId = NameAndRecordId,
        RecordID = RecordId,
        AutoDetect = 0x800000,
        AgencyCode = 0x1000000,
        LastName = Name,
        LastNameAndFirstName = Name,
        LastNameFirstName = Name,
        CardIdentifier = ContributionCode,
        ReferenceId = ContributionCode,
        CardRecordIdentifier = RecordId,
        RowId = RecordId,
        ID = RecordId,
        Uid = UID,
        GetRecordByCardIdentification = ContributionCode,
        GetRecordByContactNameExactMatch = Name,
        GetRecordById = RecordId
    }

    public enum ImportFileVersion
    {
        LessThan12_1,
        AtLeast12_1,
        Premier,
        PremierV3,
        OneSix,
        OneSeventeen,
        Huxley = AtLeast12_1,
        V2021_1 = AtLeast12_1,
        PremierFormat = PremierV3,
        Ver13_1 = AtLeast12_1,
        Version1Premier = Premier,
        PremierVersion1 = Premier,
        Version1 = LessThan12_1
    }

    /// <summary>What the user chose for an import: the kind of data, the file's version and what to do with duplicates.</summary>
    public class ImportSettings
    {
        public ImportExportTypes Type { get; set; }
        public ImportExportSubTypes SubType { get; set; }
        public ImportFileVersion FileVersion { get; set; }
        public IdentifyBy IdentifyBy { get; set; }
        public DuplicateCheckMode DuplicateCheckMode { get; set; }
        public SkipConsolidate SkipConsolidate { get; set; }
        public bool SuppressChanges { get; set; }
        public bool? OnlineInvoicePayment { get; set; }
        public bool? ApplySurcharge { get; set; }
    }

    public enum SkipConsolidate
    {
        None,
        Error,
        Yes
    }

    public enum ImportResultType
    {
        Success,
        HasWarnings,
        HasErrors,
        HasNonImportedRecords
    }

    /// <summary>The outcome of importing one record (or block of records): its messages, and its lines where it did not go in cleanly.</summary>
    public interface IImportResult
    {
        IEnumerable<IValidationResult> ValidationResults { get; }
        ImportResultType Type { get; set; }
        IEnumerable<IEnumerable<string>> RecordLines { get; }
    }

    /// <summary>An import of one kind of data: the rows of a record (or block) with the property each column maps to go in with the data cache.</summary>
    public interface IImportService : IService
    {
        IDataCache Cache { get; set; }
        IEnumerable<IImportResult> ImportData(ImportSettings settings, IEnumerable<PropertyMapping> mappings, IEnumerable<IEnumerable<string>> rows);
    }

    /// <summary>An open data file being imported.</summary>
    public interface IImportExportContext
    {
    }

    /// <summary>The names of the fields of the import and export layouts; a layout's fields share its prefix (Account_, Job_ ...).</summary>
    public enum ImportExportAttributeName
    {
        Unknown,
        InventoryAdjustment_EventId,
        InventoryAdjustment_Date,
        InventoryAdjustment_YearEndAdjustment,
        InventoryAdjustment_Memo,
        InventoryAdjustment_Category,
        InventoryAdjustment_ItemNumber,
        InventoryAdjustment_Location,
        InventoryAdjustment_Quantity,
        InventoryAdjustment_UnitCost,
        InventoryAdjustment_Amount,
        InventoryAdjustment_Account,
        InventoryAdjustment_Job,
        InventoryAdjustment_AllocationMemo,
        Job_Number,
        Job_Name,
        Job_Header,
        Job_SubJobOf,
        Job_Inactive,
        Job_Description,
        Job_Contact,
        Job_PercentCompleted,
        Job_StartDate,
        Job_FinishDate,
        Job_Manager,
        Job_LinkedCustomer,
        Job_TrackReimbursables,
        CustomListValue_Value,
        CustomListValue_Type,
        CustomListValue_ListIndex,
        CustomListValue_UpdateName,
        NonConTaxCode_Code,
        NonConTaxCode_Description,
        NonConTaxCode_Type,
        NonConTaxCode_Rate,
        NonConTaxCode_TaxCollectedAccount,
        NonConTaxCode_TaxPaidAccount,
        NonConTaxCode_LinkedCard,
        NonConTaxCode_Threshold,
        NonConTaxCode_IncludeInGstReturn,
        ConTaxCode_Code,
        ConTaxCode_Description,
        ConTaxCode_Children,
        Account_Number,
        Account_Name,
        Account_Header,
        Account_Balance,
        Account_Type,
        Account_TaxCode,
        Account_Currency,
        Account_Inactive,
        Account_LinkCode,
        Account_BankNumber,
        Account_BankAccountNumber,
        Account_BankAccountName,
        Account_CreateBankFile,
        Account_CompanyTradingName,
        Account_BankCode,
        Account_DirectEntryUserId,
        Account_SelfBalancing,
        Account_Description,
        Account_CashFlowClassification,
        Account_ReportSubtotal,
        Account_LastChequeNumber,
        Account_ParentAccount,
        Budgets_AccountNumber,
        Budgets_AccountName,
        Budgets_ThisYearPeriod1,
        Budgets_ThisYearPeriod2,
        Budgets_ThisYearPeriod3,
        Budgets_ThisYearPeriod4,
        Budgets_ThisYearPeriod5,
        Budgets_ThisYearPeriod6,
        Budgets_ThisYearPeriod7,
        Budgets_ThisYearPeriod8,
        Budgets_ThisYearPeriod9,
        Budgets_ThisYearPeriod10,
        Budgets_ThisYearPeriod11,
        Budgets_ThisYearPeriod12,
        Budgets_NextYearPeriod1,
        Budgets_NextYearPeriod2,
        Budgets_NextYearPeriod3,
        Budgets_NextYearPeriod4,
        Budgets_NextYearPeriod5,
        Budgets_NextYearPeriod6,
        Budgets_NextYearPeriod7,
        Budgets_NextYearPeriod8,
        Budgets_NextYearPeriod9,
        Budgets_NextYearPeriod10,
        Budgets_NextYearPeriod11,
        Budgets_NextYearPeriod12,
        Activity_Identifier,
        Activity_Name,
        Activity_Description,
        Activity_UseDescriptionOnSales,
        Activity_NonHourly,
        Activity_NonChargeable,
        Activity_UseRate,
        Activity_Rate,
        Activity_IncomeAccount,
        Activity_TaxCode,
        Activity_UnitOfMeasure,
        Activity_Inactive,
        GeneralJournal_EventId,
        GeneralJournal_DateOccurred,
        GeneralJournal_Memo,
        GeneralJournal_BasReportType,
        GeneralJournal_Inclusive,
        GeneralJournal_AccountId,
        GeneralJournal_Amount,
        GeneralJournal_AmountForeign,
        GeneralJournal_IsCredit,
        GeneralJournal_ExDebitAmount,
        GeneralJournal_InDebitAmount,
        GeneralJournal_ExCreditAmount,
        GeneralJournal_InCreditAmount,
        GeneralJournal_JobId,
        GeneralJournal_Description,
        GeneralJournal_TaxCodeId,
        GeneralJournal_NonGSTAmount,
        GeneralJournal_EffectiveTaxAmount,
        GeneralJournal_EffectiveTaxAmountForeign,
        GeneralJournal_ImportDutyAmount,
        GeneralJournal_LCTAmount,
        GeneralJournal_CurrencyCode,
        GeneralJournal_ExchangeRate,
        GeneralJournal_CategoryId,
        TransactionJournal_EventId,
        TransactionJournal_DateOccurred,
        TransactionJournal_IsYearEndAdjustment,
        TransactionJournal_Memo,
        TransactionJournal_AccountId,
        TransactionJournal_Amount,
        TransactionJournal_IsCredit,
        TransactionJournal_InDebitAmount,
        TransactionJournal_InCreditAmount,
        TransactionJournal_JobId,
        TransactionJournal_Description,
        TransactionJournal_CurrencyId,
        TransactionJournal_Rate,
        TransactionJournal_CategoryId,
        Item_Number,
        Item_Name,
        Item_Buy,
        Item_Sell,
        Item_Inventory,
        Item_AssetAccount,
        Item_IncomeAccount,
        Item_ExpenseAccount,
        Item_Description,
        Item_UseDescription,
        Item_BuyingUnit,
        Item_ItemsPerBuyingUnit,
        Item_ReorderQuantity,
        Item_AlertLevel,
        Item_StandardCost,
        Item_BuyTaxCode,
        Item_SellingPrice,
        Item_SellingUnit,
        Item_ItemsPerSellingUnit,
        Item_SellTaxCode,
        Item_InclusiveTax,
        Item_CalcSalesTaxOn,
        Item_Inactive,
        Item_Supplier,
        Item_SupplierItemNumber,
        Item_QuantityBreak1,
        Item_QuantityBreak2,
        Item_QuantityBreak3,
        Item_QuantityBreak4,
        Item_QuantityBreak5,
        Item_PriceLevelABreak1,
        Item_PriceLevelABreak2,
        Item_PriceLevelABreak3,
        Item_PriceLevelABreak4,
        Item_PriceLevelABreak5,
        Item_PriceLevelBBreak1,
        Item_PriceLevelBBreak2,
        Item_PriceLevelBBreak3,
        Item_PriceLevelBBreak4,
        Item_PriceLevelBBreak5,
        Item_PriceLevelCBreak1,
        Item_PriceLevelCBreak2,
        Item_PriceLevelCBreak3,
        Item_PriceLevelCBreak4,
        Item_PriceLevelCBreak5,
        Item_PriceLevelDBreak1,
        Item_PriceLevelDBreak2,
        Item_PriceLevelDBreak3,
        Item_PriceLevelDBreak4,
        Item_PriceLevelDBreak5,
        Item_PriceLevelEBreak1,
        Item_PriceLevelEBreak2,
        Item_PriceLevelEBreak3,
        Item_PriceLevelEBreak4,
        Item_PriceLevelEBreak5,
        Item_PriceLevelFBreak1,
        Item_PriceLevelFBreak2,
        Item_PriceLevelFBreak3,
        Item_PriceLevelFBreak4,
        Item_PriceLevelFBreak5,
        Sales_LastName,
        Sales_FirstName,
        Sales_CardId,
        Sales_RecordId,
        Sales_AddressLine1,
        Sales_AddressLine2,
        Sales_AddressLine3,
        Sales_AddressLine4,
        Sales_SaleStatus,
        Sales_Inclusive,
        Sales_InvoiceNo,
        Sales_Date,
        Sales_CustomerPO,
        Sales_ShipVia,
        Sales_DeliveryStatus,
        Sales_Description,
        Sales_AccountNumber,
        Sales_Amount,
        Sales_IncTaxAmount,
        Sales_Job,
        Sales_Comment,
        Sales_JournalMemo,
        Sales_SalespersonLastName,
        Sales_SalespersonFirstName,
        Sales_ShippingDate,
        Sales_ReferralSource,
        Sales_TaxCode,
        Sales_NonGstAmount,
        Sales_TaxAmount,
        Sales_GstAmount,
        Sales_LctAmount,
        Sales_FreightAmount,
        Sales_IncFreightAmount,
        Sales_FreightTaxCode,
        Sales_FreightNonGstAmount,
        Sales_FreightTaxAmount,
        Sales_FreightGstAmount,
        Sales_FreightLctAmount,
        Sales_CurrencyCode,
        Sales_ExchangeRate,
        Sales_PaymentTerms,
        Sales_DiscountDays,
        Sales_BalanceDueDays,
        Sales_Discount,
        Sales_MonthlyCharge,
        Sales_AmountPaid,
        Sales_PaymentMethod,
        Sales_PaymentNotes,
        Sales_NameOnCard,
        Sales_CardNumber,
        Sales_AuthorisationCode,
        Sales_Bsb,
        Sales_BankAccountNumber,
        Sales_BankAccountName,
        Sales_ChequeNumber,
        Sales_Category,
        ItemSales_ItemNumber,
        ItemSales_Quantity,
        ItemSales_Price,
        ItemSales_IncTaxPrice,
        ItemSales_Discount,
        ItemSales_Location,
        ProfessionalSales_Date,
        TimeBillingSales_Date,
        TimeBillingSales_ActivityId,
        TimeBillingSales_Units,
        TimeBillingSales_Rate,
        TimeBillingSales_Location,
        Purchases_LastName,
        Purchases_FirstName,
        Purchases_CardId,
        Purchases_RecordId,
        Purchases_AddressLine1,
        Purchases_AddressLine2,
        Purchases_AddressLine3,
        Purchases_AddressLine4,
        Purchases_PurchaseStatus,
        Purchases_Inclusive,
        Purchases_PurchaseNo,
        Purchases_Date,
        Purchases_SupplierInvoiceNo,
        Purchases_ShipVia,
        Purchases_DeliveryStatus,
        Purchases_Description,
        Purchases_AccountNumber,
        Purchases_Amount,
        Purchases_IncTaxAmount,
        Purchases_Job,
        Purchases_Comment,
        Purchases_JournalMemo,
        Purchases_ShippingDate,
        Purchases_TaxCode,
        Purchases_NonGstAmount,
        Purchases_TaxAmount,
        Purchases_GstAmount,
        Purchases_ImportDutyAmount,
        Purchases_FreightAmount,
        Purchases_IncFreightAmount,
        Purchases_FreightTaxCode,
        Purchases_FreightNonGstAmount,
        Purchases_FreightTaxAmount,
        Purchases_FreightGstAmount,
        Purchases_FreightImportDutyAmount,
        Purchases_CurrencyCode,
        Purchases_ExchangeRate,
        Purchases_PaymentTerms,
        Purchases_DiscountDays,
        Purchases_BalanceDueDays,
        Purchases_Discount,
        Purchases_AmountPaid,
        Purchases_Category,
        ItemPurchases_ItemNumber,
        ItemPurchases_Quantity,
        ItemPurchases_Received,
        ItemPurchases_Billed,
        ItemPurchases_Order,
        ItemPurchases_Price,
        ItemPurchases_IncTaxPrice,
        ItemPurchases_Discount,
        ItemPurchases_Total,
        ItemPurchases_IncTaxTotal,
        ItemPurchases_Location,
        ProfessionalPurchases_Date,
        PayBill_LastName,
        PayBill_FirstName,
        PayBill_Address1,
        PayBill_Address2,
        PayBill_Address3,
        PayBill_Address4,
        PayBill_AccountId,
        PayBill_ChequeNumber,
        PayBill_Date,
        PayBill_Memo,
        PayBill_ChequeAlreadyPrinted,
        PayBill_CurrencyId,
        PayBill_Rate,
        PayBill_StatementText,
        PayBill_Particulars,
        PayBill_Code,
        PayBill_Reference,
        PayBill_CardId,
        PayBill_RecordId,
        PayBill_DeliveryStatus,
        PayBill_PurchaseNumber,
        PayBill_SupplierNumber,
        PayBill_BillDate,
        PayBill_Amount,
        PayBill_Text01,
        PayBill_Text02,
        PayBill_Text03,
        ReceivePayment_LastName,
        ReceivePayment_FirstName,
        ReceivePayment_CardId,
        ReceivePayment_RecordId,
        ReceivePayment_AccountId,
        ReceivePayment_EventId,
        ReceivePayment_Date,
        ReceivePayment_Memo,
        ReceivePayment_CurrencyId,
        ReceivePayment_Rate,
        ReceivePayment_PaymentMethod,
        ReceivePayment_PaymentNotes,
        ReceivePayment_CardName,
        ReceivePayment_CardNumber,
        ReceivePayment_ExpiryDate,
        ReceivePayment_AuthorisationCode,
        ReceivePayment_Bsb,
        ReceivePayment_AccountNumber,
        ReceivePayment_DrawerAccountName,
        ReceivePayment_BankBranch,
        ReceivePayment_AccountName,
        ReceivePayment_ChequeNumber,
        ReceivePayment_InvoiceNo,
        ReceivePayment_InvoiceDate,
        ReceivePayment_CustomerPONo,
        ReceivePayment_Amount,
        CashPayment_AccountId,
        CashPayment_ChequeNumber,
        CashPayment_Date,
        CashPayment_Inclusive,
        CashPayment_LastName,
        CashPayment_FirstName,
        CashPayment_CardId,
        CashPayment_RecordId,
        CashPayment_Address1,
        CashPayment_Address2,
        CashPayment_Address3,
        CashPayment_Address4,
        CashPayment_Memo,
        CashPayment_AllocationAccountId,
        CashPayment_Description,
        CashPayment_Amount,
        CashPayment_IncTaxAmount,
        CashPayment_JobId,
        CashPayment_TaxCodeId,
        CashPayment_NonGstAmount,
        CashPayment_TaxAmount,
        CashPayment_ImportDutyAmount,
        CashPayment_CurrencyCode,
        CashPayment_ExchangeRate,
        CashPayment_ChequeAlreadyPrinted,
        CashPayment_DeliveryStatus,
        CashPayment_Text01,
        CashPayment_Text02,
        CashPayment_Text03,
        CashPayment_CategoryId,
        CashReceipt_AccountId,
        CashReceipt_EventId,
        CashReceipt_Date,
        CashReceipt_Inclusive,
        CashReceipt_LastName,
        CashReceipt_FirstName,
        CashReceipt_CardId,
        CashReceipt_RecordId,
        CashReceipt_Memo,
        CashReceipt_AllocationAccountId,
        CashReceipt_Description,
        CashReceipt_Amount,
        CashReceipt_IncTaxAmount,
        CashReceipt_JobId,
        CashReceipt_TaxCodeId,
        CashReceipt_NonGstAmount,
        CashReceipt_TaxAmount,
        CashReceipt_ImportDutyAmount,
        CashReceipt_CurrencyCode,
        CashReceipt_ExchangeRate,
        CashReceipt_PaymentMethod,
        CashReceipt_AccountName,
        CashReceipt_BankNumber,
        CashReceipt_AccountNumber,
        CashReceipt_ChequeNumber,
        CashReceipt_CardNumber,
        CashReceipt_CardName,
        CashReceipt_AuthorisationCode,
        CashReceipt_Notes,
        CashReceipt_CategoryId,
        ActivitySlip_SlipId,
        ActivitySlip_Date,
        ActivitySlip_Name,
        ActivitySlip_Name2,
        ActivitySlip_CardId,
        ActivitySlip_RecordId,
        ActivitySlip_CustName,
        ActivitySlip_CustName2,
        ActivitySlip_ActivityId,
        ActivitySlip_Job,
        ActivitySlip_PayrollCategory,
        ActivitySlip_Notes,
        ActivitySlip_Units,
        ActivitySlip_Rate,
        ActivitySlip_AdjustmentUnits,
        ActivitySlip_AdjustmentDollars,
        ActivitySlip_AlreadyBilledUnits,
        ActivitySlip_AlreadyBilledDollars,
        ActivitySlip_StartTime,
        ActivitySlip_StopTime,
        Timesheet_LastName,
        Timesheet_FirstName,
        Timesheet_EmployeeCardId,
        Timesheet_EmployeeRecordId,
        Timesheet_PayrollCategory,
        Timesheet_Job,
        Timesheet_CustomerLastName,
        Timesheet_CustomerFirstName,
        Timesheet_CustomerCardId,
        Timesheet_CustomerRecordId,
        Timesheet_Notes,
        Timesheet_Date,
        Timesheet_Units,
        Timesheet_StartStopTime,
        Card_LastName,
        Card_FirstName,
        Card_CardId,
        Card_Inactive,
        Card_Currency,
        Card_Notes,
        Card_RecordId,
        Card_Address1Line1,
        Card_Address1Line2,
        Card_Address1Line3,
        Card_Address1Line4,
        Card_Address1City,
        Card_Address1State,
        Card_Address1Postcode,
        Card_Address1Country,
        Card_Address1Phone1,
        Card_Address1Phone2,
        Card_Address1Phone3,
        Card_Address1Fax,
        Card_Address1Email,
        Card_Address1Website,
        Card_Address1Salutation,
        Card_Address2Line1,
        Card_Address2Line2,
        Card_Address2Line3,
        Card_Address2Line4,
        Card_Address2City,
        Card_Address2State,
        Card_Address2Postcode,
        Card_Address2Country,
        Card_Address2Phone1,
        Card_Address2Phone2,
        Card_Address2Phone3,
        Card_Address2Fax,
        Card_Address2Email,
        Card_Address2Website,
        Card_Address2Salutation,
        Card_CustomList1,
        Card_CustomList2,
        Card_CustomList3,
        Card_CustomField1,
        Card_CustomField2,
        Card_CustomField3,
        CustomerCard_BillingRate,
        CustomerCard_PaymentIsDue,
        CustomerCard_DiscountDays,
        CustomerCard_BalanceDueDays,
        CustomerCard_EarlyPaymentDiscount,
        CustomerCard_LatePaymentCharge,
        CustomerCard_TaxCode,
        CustomerCard_FreightTaxCode,
        CustomerCard_UseCustomerTaxCode,
        CustomerCard_TaxIdNumber,
        CustomerCard_VolumeDiscount,
        CustomerCard_ABN,
        CustomerCard_ABNBranch,
        CustomerCard_IncomeAccount,
        CustomerCard_PriceLevel,
        CustomerCard_InvoiceLayout,
        CustomerCard_InvoiceDelivery,
        CustomerCard_PrintedForm,
        CustomerCard_Memo,
        CustomerCard_PaymentMethod,
        CustomerCard_PaymentNotes,
        CustomerCard_BSB,
        CustomerCard_BankAccountNumber,
        CustomerCard_BankAccountName,
        SupplierCard_PaymentIsDue,
        SupplierCard_DiscountDays,
        SupplierCard_BalanceDueDays,
        SupplierCard_EarlyPaymentDiscount,
        SupplierCard_TaxCode,
        SupplierCard_FreightTaxCode,
        SupplierCard_UseSupplierTaxCode,
        SupplierCard_TaxIdNumber,
        SupplierCard_VolumeDiscount,
        SupplierCard_ABN,
        SupplierCard_ABNBranch,
        SupplierCard_PurchaseLayout,
        SupplierCard_PurchaseDelivery,
        SupplierCard_PrintedForm,
        SupplierCard_Memo,
        SupplierCard_CostPerHour,
        SupplierCard_RemittanceMethod,
        SupplierCard_RemittanceAddress,
        SupplierCard_ReportTaxablePayments,
        SupplierCard_BSB,
        SupplierCard_BankAccountNumber,
        SupplierCard_BankAccountName,
        SupplierCard_StatementText,
        EmployeeCard_PaymentMethod,
        EmployeeCard_BankAccounts,
        EmployeeCard_BSB,
        EmployeeCard_BankAccountNumber,
        EmployeeCard_BankAccountName,
        EmployeeCard_BankValue,
        EmployeeCard_BankValueType,
        EmployeeCard_StatementText,
        EmployeeCard_BillingRate,
        EmployeeCard_CostPerHour,
        EmployeeCard_TaxFileNumber,
        EmployeeCard_DateOfBirth,
        EmployeeCard_Gender,
        EmployeeCard_StartDate,
        ContactLog_LastName,
        ContactLog_FirstName,
        ContactLog_CardId,
        ContactLog_CardRecordId,
        ContactLog_Contact,
        ContactLog_Date,
        ContactLog_Notes,
        ContactLog_ElapsedTime,
        ContactLog_RecontactDate,
        ContactLog_RemoveFromAlert,
        ContactLog_RecordId,
        SupplierLastName,
        CardIdSupplier,
        CardIdSupplierRecId,
        LastName,
        IdentifyByReferenceId,
        IdentifyByRowId,
        CustomerLastName,
        CardId,
        CardRecordId
    }

    /// <summary>Labels a field of an import or export layout on the entity (or export view) property it maps to.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ImportExportAttribute : Attribute
    {
        public ImportExportAttribute(ImportExportAttributeName attribute, string label)
        {
            Attribute = attribute;
            Label = label;
            CanImport = true;
            CanExport = true;
        }

        public ImportExportAttributeName Attribute { get; private set; }
        public string Label { get; private set; }
        public bool IsMandatory { get; set; }
        public int KeyGroup { get; set; }
        public ComplianceRegion Region { get; set; }
        public ProductCode Product { get; set; }
        public string PremierLabel { get; set; }
        public bool CanImport { get; set; }
        public bool CanExport { get; set; }
    }

    public interface IImportExportPropertyInfo
    {
        string Label { get; }
        bool IsMandatory { get; }
        int KeyGroup { get; }
        ImportExportAttributeName Attribute { get; }
        ComplianceRegion Region { get; }
        ProductCode Product { get; }
        string PremierLabel { get; }
        IEnumerable<ImportFileVersion> RestrictToFileVersions { get; }
    }

    /// <summary>The company file's data an import looks up again and again (accounts, tax codes, preferences), read once.</summary>
    public interface IDataCache
    {
        IAccountingProperties GetAccountingProperties();
        IIntCompanyPreferences GetCompanyPreferences();
        IIntCompanySettings GetCompanySettings();
        IEnumerable<T> GetItemList<T>() where T : class, IEntity;
        IDictionary<int, T> GetItemMap<T>() where T : class, IEntity;
        void AddOrUpdateItem<T>(T item) where T : class, IEntity;
    }

    /// <summary>Thrown by an import with the messages that stop a record from going in.</summary>
    public class HuxleyImportException : Exception
    {
        public HuxleyImportException(IEnumerable<IValidationResult> validationResults) : base("The record cannot be imported.")
        {
            ValidationResults = validationResults;
        }

        public HuxleyImportException(string message) : base(message)
        {
            ValidationResults = new IValidationResult[0];
        }

        public HuxleyImportException(IValidationResult validationResult) : this(new[] { validationResult })
        {
        }

        public IEnumerable<IValidationResult> ValidationResults { get; private set; }
    }

    public delegate void ExportProgress(object sender, ExportProgressEventArgs e);

    public class ExportProgressEventArgs : EventArgs
    {
        public int TotalProcessed { get; set; }
    }

    /// <summary>An export of one kind of data: its layout's fields, and the file written with the fields mapped.</summary>
    public interface IExportService : IService
    {
        IEnumerable<IImportExportPropertyInfo> GetProperties();
        Stream ExportData(string dataFormat, IEnumerable<PropertyMapping> mappings, object[] parameters);
        Stream ExportData(string dataFormat, IEnumerable<PropertyMapping> mappings, object[] parameters, object[] criterias, string filename, IList<string> fields);
        event ExportProgress ExportProgress;
    }

    public delegate void SendToAccountantProgress(object sender, SendToAccountantProgressEventArgs eventArgs);

    /// <summary>How far an export for the accountant is (percent) and what it is doing.</summary>
    public class SendToAccountantProgressEventArgs : EventArgs
    {
        public SendToAccountantProgressEventArgs(int percentComplete, string description)
        {
            PercentComplete = percentComplete;
            Description = description;
        }

        public int PercentComplete { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>Writes the accounts and the journal of a period as a CeeData file, reporting how far it has got.</summary>
    public interface IExportToCeeDataService : IService
    {
        event ExportToCeeDataProgress ExportToCeeDataProgress;
        string ExportToCeeData(DateTime startDate, DateTime endDate, string jrnlType);
    }

    public delegate void ExportToCeeDataProgress(object sender, ExportToCeeDataEventArgs e);

    /// <summary>How far an export to CeeData has got, in percent.</summary>
    public class ExportToCeeDataEventArgs : EventArgs
    {
        public ExportToCeeDataEventArgs(int percentComplete)
        {
            PercentComplete = percentComplete;
        }

        public int PercentComplete { get; private set; }
    }

    /// <summary>Imports a Retail Manager file (tax codes, suppliers, purchases and journals) through the retail import container.</summary>
    public interface IRetailManagerImportService : IService
    {
        event ImportRetailManagerProgress ImportRetailManagerProgress;
        IDataCache Cache { get; set; }
        IImportExportContext OpenData(Stream stream);
        string GetHeader(IImportExportContext data);
        IEnumerable<IImportResult> ImportData(IImportExportContext context, bool suppressChanges);
    }

    public delegate void ImportRetailManagerProgress(object sender, EventArgs e);

    /// <summary>Imports the accounts an accountant sends back (the account layout through the master import).</summary>
    public interface IReceiveFromAccountantService : IService
    {
        IDataCache Cache { get; set; }
        IEnumerable<IImportResult> ImportData(IEnumerable<IEnumerable<string>> rows, bool suppressChanges);
    }
}
