// Stand-in for the presentation layer's export views (VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export): the fields of
// each kind of data as its export file lays them out, each labelled with the import/export attribute of its field.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export
{
    /// <summary>
    /// Declares one interface per kind of record, each extending IEntity, whose properties carry
    /// ImportExport attributes that pair an ImportExportAttributeName value with a string that is
    /// usually the property's own name, prefixed with Budgets. for the budget periods and a dotted
    /// path such as BankingDetails.BankDetails.BankNumber for some bank fields of IAccountDetails.
    /// Several properties carry two or three attributes, so one property stands for the matching
    /// field in more than one layout: ITaxCodeDetail.Code serves both tax code kinds, and
    /// ICardDetail.BankNumber serves customer, supplier and employee cards. The attribute name and
    /// the property do not always read alike, as Activity_Inactive is tied to IsVisible and
    /// Activity_NonChargeable to Chargeable. Some properties have no attribute at all, such as the
    /// EventRecordId of the line-level interfaces, IAccountBudgetDetails.IsHeader, and
    /// ITransactionJournalDetail's JournalLineId and Memo. The interfaces hold no logic.
    /// </summary>
    public interface IAccountBudgetDetails : IEntity
    {
        [ImportExport(ImportExportAttributeName.Budgets_AccountNumber, "AccountNumber")] string AccountNumber { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_AccountName, "AccountName")] string AccountName { get; set; }
        bool IsHeader { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod1, "Budgets.ThisYearPeriod1")] decimal ThisYearPeriod1 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod2, "Budgets.ThisYearPeriod2")] decimal ThisYearPeriod2 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod3, "Budgets.ThisYearPeriod3")] decimal ThisYearPeriod3 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod4, "Budgets.ThisYearPeriod4")] decimal ThisYearPeriod4 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod5, "Budgets.ThisYearPeriod5")] decimal ThisYearPeriod5 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod6, "Budgets.ThisYearPeriod6")] decimal ThisYearPeriod6 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod7, "Budgets.ThisYearPeriod7")] decimal ThisYearPeriod7 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod8, "Budgets.ThisYearPeriod8")] decimal ThisYearPeriod8 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod9, "Budgets.ThisYearPeriod9")] decimal ThisYearPeriod9 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod10, "Budgets.ThisYearPeriod10")] decimal ThisYearPeriod10 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod11, "Budgets.ThisYearPeriod11")] decimal ThisYearPeriod11 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_ThisYearPeriod12, "Budgets.ThisYearPeriod12")] decimal ThisYearPeriod12 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod1, "Budgets.NextYearPeriod1")] decimal NextYearPeriod1 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod2, "Budgets.NextYearPeriod2")] decimal NextYearPeriod2 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod3, "Budgets.NextYearPeriod3")] decimal NextYearPeriod3 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod4, "Budgets.NextYearPeriod4")] decimal NextYearPeriod4 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod5, "Budgets.NextYearPeriod5")] decimal NextYearPeriod5 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod6, "Budgets.NextYearPeriod6")] decimal NextYearPeriod6 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod7, "Budgets.NextYearPeriod7")] decimal NextYearPeriod7 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod8, "Budgets.NextYearPeriod8")] decimal NextYearPeriod8 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod9, "Budgets.NextYearPeriod9")] decimal NextYearPeriod9 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod10, "Budgets.NextYearPeriod10")] decimal NextYearPeriod10 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod11, "Budgets.NextYearPeriod11")] decimal NextYearPeriod11 { get; set; }
        [ImportExport(ImportExportAttributeName.Budgets_NextYearPeriod12, "Budgets.NextYearPeriod12")] decimal NextYearPeriod12 { get; set; }
    }

    public interface IActivityDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.Activity_Identifier, "Identifier")] string Identifier { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_Name, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_Description, "Description")] string Description { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_UseDescriptionOnSales, "UseDescriptionOnSales")] bool UseDescriptionOnSales { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_NonHourly, "UnitType")] int UnitType { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_NonChargeable, "Chargeable")] bool Chargeable { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_UseRate, "RateToUse")] int RateToUse { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_Rate, "Rate")] decimal Rate { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_IncomeAccount, "IncomeAccountId")] int? IncomeAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_TaxCode, "SoldTaxCodeId")] int? SoldTaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_UnitOfMeasure, "UnitDescription")] string UnitDescription { get; set; }
        [ImportExport(ImportExportAttributeName.Activity_Inactive, "IsVisible")] bool IsVisible { get; set; }
    }

    /// <summary>
    /// An activity slip in the activity slip layout's fields: its employee's (or supplier's) and customer's names and card ID, its
    /// activity and job by identifier, the payroll category by its name, its units, rate, adjustments and amounts already billed.
    /// </summary>
    public interface IActivitySlipDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.ActivitySlip_SlipId, "SlipId")] string SlipId { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Date, "Date")] DateTime Date { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Name, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Name2, "Name2")] string Name2 { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_CardId, "CardId")] string CardId { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_CustName, "CustName")] string CustName { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_CustName2, "CustName2")] string CustName2 { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_ActivityId, "ActivityId")] string ActivityId { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Job, "Job")] string Job { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_PayrollCategory, "PayrollCategory")] string PayrollCategory { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Notes, "Notes")] string Notes { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Units, "Units")] decimal Units { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_Rate, "Rate")] decimal Rate { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_AdjustmentUnits, "AdjustmentUnits")] decimal AdjustmentUnits { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_AdjustmentDollars, "AdjustmentDollars")] decimal AdjustmentDollars { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_AlreadyBilledUnits, "AlreadyBilledUnits")] decimal AlreadyBilledUnits { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_AlreadyBilledDollars, "AlreadyBilledDollars")] decimal AlreadyBilledDollars { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_StartTime, "StartTime")] DateTime? StartTime { get; set; }
        [ImportExport(ImportExportAttributeName.ActivitySlip_StopTime, "StopTime")] DateTime? StopTime { get; set; }
    }

    /// <summary>A line of an inventory adjustment with its adjustment's number, date and memo (EventRecordId: the adjustment's).</summary>
    public interface IInventoryAdjustmentDetail : IEntity
    {
        int EventRecordId { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_EventId, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Date, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Memo, "Memo")] string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_ItemNumber, "ItemId")] string ItemId { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Location, "LocationId")] string LocationId { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Quantity, "Quantity")] decimal? Quantity { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_UnitCost, "UnitAmount")] decimal? UnitAmount { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Amount, "Amount")] decimal? Amount { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Account, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_Job, "JobId")] string JobId { get; set; }
        [ImportExport(ImportExportAttributeName.InventoryAdjustment_AllocationMemo, "Description")] string Description { get; set; }
    }

    public interface IJobDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.Job_Number, "Identifier")] string Identifier { get; set; }
        [ImportExport(ImportExportAttributeName.Job_Name, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.Job_Header, "IsHeader")] string IsHeader { get; set; }
        [ImportExport(ImportExportAttributeName.Job_SubJobOf, "ParentJobId")] string ParentJobId { get; set; }
        [ImportExport(ImportExportAttributeName.Job_Inactive, "IsInActive")] bool IsInActive { get; set; }
        [ImportExport(ImportExportAttributeName.Job_Description, "Description")] string Description { get; set; }
        [ImportExport(ImportExportAttributeName.Job_Contact, "Contact")] string Contact { get; set; }
        [ImportExport(ImportExportAttributeName.Job_PercentCompleted, "PercentCompleted")] double PercentCompleted { get; set; }
        [ImportExport(ImportExportAttributeName.Job_StartDate, "StartDate")] DateTime? StartDate { get; set; }
        [ImportExport(ImportExportAttributeName.Job_FinishDate, "EndDate")] DateTime? EndDate { get; set; }
        [ImportExport(ImportExportAttributeName.Job_Manager, "Manager")] string Manager { get; set; }
        [ImportExport(ImportExportAttributeName.Job_LinkedCustomer, "CustomerCardId")] string CustomerCardId { get; set; }
        [ImportExport(ImportExportAttributeName.Job_TrackReimbursables, "IsTrackingReimbursements")] bool IsTrackingReimbursements { get; set; }
    }

    public interface ICustomListDetails : IEntity
    {
        [ImportExport(ImportExportAttributeName.CustomListValue_Value, "Value")] string Value { get; set; }
        [ImportExport(ImportExportAttributeName.CustomListValue_Type, "Type")] string Type { get; set; }
        [ImportExport(ImportExportAttributeName.CustomListValue_ListIndex, "ListIndex")] int ListIndex { get; set; }
    }

    public interface ITaxCodeDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.NonConTaxCode_Code, "Code")]
        [ImportExport(ImportExportAttributeName.ConTaxCode_Code, "Code")]
        string Code { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_Description, "Description")]
        [ImportExport(ImportExportAttributeName.ConTaxCode_Description, "Description")]
        string Description { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_Type, "CodeType")] int CodeType { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_Rate, "Rate")] double Rate { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_TaxCollectedAccount, "CollectedAccountId")] string CollectedAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_TaxPaidAccount, "PaidAccountId")] string PaidAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_LinkedCard, "LinkedCardId")] string LinkedCardId { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_Threshold, "Threshold")] decimal Threshold { get; set; }
        [ImportExport(ImportExportAttributeName.NonConTaxCode_IncludeInGstReturn, "IncludeInGstReturn")] bool IncludeInGstReturn { get; set; }
        [ImportExport(ImportExportAttributeName.ConTaxCode_Children, "Children")] string Children { get; set; }
    }

    public interface IAccountDetails : IEntity
    {
        [ImportExport(ImportExportAttributeName.Account_Number, "AccountNumber")] string AccountNumber { get; set; }
        [ImportExport(ImportExportAttributeName.Account_Name, "AccountName")] string AccountName { get; set; }
        [ImportExport(ImportExportAttributeName.Account_Header, "IsHeader")] string IsHeader { get; set; }
        [ImportExport(ImportExportAttributeName.Account_Balance, "OpeningBalance")] decimal OpeningBalance { get; set; }
        [ImportExport(ImportExportAttributeName.Account_Type, "AccountType")] string AccountType { get; set; }
        [ImportExport(ImportExportAttributeName.Account_TaxCode, "TaxCodeId")] string TaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.Account_Inactive, "IsInActive")] bool IsInActive { get; set; }
        [ImportExport(ImportExportAttributeName.Account_LinkCode, "AccountantLinkCode")] string AccountantLinkCode { get; set; }
        [ImportExport(ImportExportAttributeName.Account_BankNumber, "BankingDetails.BankDetails.BankNumber")] string BankNumber { get; set; }
        [ImportExport(ImportExportAttributeName.Account_BankAccountNumber, "BankingDetails.BankDetails.BankAccountNumber")] string BankAccountNumber { get; set; }
        [ImportExport(ImportExportAttributeName.Account_BankAccountName, "BankingDetails.BankDetails.BankAccountName")] string BankAccountName { get; set; }
        [ImportExport(ImportExportAttributeName.Account_CreateBankFile, "BankingDetails.CreateBankFile")] bool CreateBankFile { get; set; }
        [ImportExport(ImportExportAttributeName.Account_CompanyTradingName, "BankingDetails.CompanyTradingName")] string CompanyTradingName { get; set; }
        [ImportExport(ImportExportAttributeName.Account_BankCode, "BankingDetails.BankCode")] string BankCode { get; set; }
        [ImportExport(ImportExportAttributeName.Account_DirectEntryUserId, "BankingDetails.DirectEntryUserId")] string DirectEntryUserId { get; set; }
        [ImportExport(ImportExportAttributeName.Account_SelfBalancing, "BankingDetails.IncludeSelfBalancingTransaction")] bool IncludeSelfBalancingTransaction { get; set; }
        [ImportExport(ImportExportAttributeName.Account_Description, "AccountDescription")] string AccountDescription { get; set; }
        [ImportExport(ImportExportAttributeName.Account_CashFlowClassification, "ClassificationForStatementOfCashFlow")] string ClassificationForStatementOfCashFlow { get; set; }
        [ImportExport(ImportExportAttributeName.Account_ReportSubtotal, "ReportSubtotal")] bool ReportSubtotal { get; set; }
        [ImportExport(ImportExportAttributeName.Account_ParentAccount, "ParentAccountIdentifier")] string ParentAccountIdentifier { get; set; }
    }

    /// <summary>A general journal line with its entry's number, date and memo (Id: the entry's).</summary>
    public interface IGeneralJournalDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.GeneralJournal_EventId, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_DateOccurred, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_Memo, "Memo")] string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_AccountId, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_Amount, "Amount")] decimal Amount { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_IsCredit, "IsCredit")] bool IsCredit { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_JobId, "JobId")] string JobId { get; set; }
        [ImportExport(ImportExportAttributeName.GeneralJournal_Description, "Description")] string Description { get; set; }
    }

    /// <summary>A line of a journal transaction with its transaction's number and date (EventRecordId: the transaction's).</summary>
    public interface ITransactionJournalDetail : IEntity
    {
        int EventRecordId { get; set; }
        int? JournalLineId { get; set; }
        string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.TransactionJournal_EventId, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.TransactionJournal_DateOccurred, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.TransactionJournal_AccountId, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.TransactionJournal_Amount, "Amount")] decimal? Amount { get; set; }
        [ImportExport(ImportExportAttributeName.TransactionJournal_IsCredit, "IsCredit")] string IsCredit { get; set; }
        [ImportExport(ImportExportAttributeName.TransactionJournal_JobId, "JobId")] string JobId { get; set; }
    }

    public interface IItemDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.Item_Number, "ItemNumber")] string ItemNumber { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Name, "ItemName")] string ItemName { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Buy, "IsPurchased")] string IsPurchased { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Sell, "IsSold")] string IsSold { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Inventory, "IsInventoried")] string IsInventoried { get; set; }
        [ImportExport(ImportExportAttributeName.Item_AssetAccount, "AssetAccountId")] string AssetAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.Item_IncomeAccount, "IncomeAccountId")] string IncomeAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.Item_ExpenseAccount, "CostOfSalesAccountId")] string CostOfSalesAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Description, "ItemDescription")] string ItemDescription { get; set; }
        [ImportExport(ImportExportAttributeName.Item_UseDescription, "UseItemDescriptionOnSalesPurchases")] string UseItemDescriptionOnSalesPurchases { get; set; }
        [ImportExport(ImportExportAttributeName.Item_BuyingUnit, "BuyingUnitOfMeasure")] string BuyingUnitOfMeasure { get; set; }
        [ImportExport(ImportExportAttributeName.Item_ItemsPerBuyingUnit, "NumberItemsPerBuyingUnit")] double? NumberItemsPerBuyingUnit { get; set; }
        [ImportExport(ImportExportAttributeName.Item_ReorderQuantity, "DefaultReorderQuantity")] double DefaultReorderQuantity { get; set; }
        [ImportExport(ImportExportAttributeName.Item_AlertLevel, "RestockingAlertLevel")] double RestockingAlertLevel { get; set; }
        [ImportExport(ImportExportAttributeName.Item_StandardCost, "StandardCost")] decimal StandardCost { get; set; }
        [ImportExport(ImportExportAttributeName.Item_BuyTaxCode, "BuyTaxCodeId")] string BuyTaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.Item_SellingPrice, "BaseSellingPrice")] decimal? BaseSellingPrice { get; set; }
        [ImportExport(ImportExportAttributeName.Item_SellingUnit, "SellingUnitOfMeasure")] string SellingUnitOfMeasure { get; set; }
        [ImportExport(ImportExportAttributeName.Item_ItemsPerSellingUnit, "NumberItemsPerSellingUnit")] double? NumberItemsPerSellingUnit { get; set; }
        [ImportExport(ImportExportAttributeName.Item_SellTaxCode, "SellTaxCodeId")] string SellTaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.Item_InclusiveTax, "IsInclusive")] bool IsInclusive { get; set; }
        [ImportExport(ImportExportAttributeName.Item_CalcSalesTaxOn, "CalcSalesTaxOn")] int CalcSalesTaxOn { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Inactive, "IsInactive")] bool IsInactive { get; set; }
        [ImportExport(ImportExportAttributeName.Item_Supplier, "SupplierId")] string SupplierId { get; set; }
        [ImportExport(ImportExportAttributeName.Item_SupplierItemNumber, "SupplierItemNumber")] string SupplierItemNumber { get; set; }
        [ImportExport(ImportExportAttributeName.Item_QuantityBreak1, "QuantityBreak1")] double? QuantityBreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_QuantityBreak2, "QuantityBreak2")] double? QuantityBreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_QuantityBreak3, "QuantityBreak3")] double? QuantityBreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_QuantityBreak4, "QuantityBreak4")] double? QuantityBreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_QuantityBreak5, "QuantityBreak5")] double? QuantityBreak5 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak1, "PriceLevelABreak1")] decimal? PriceLevelABreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak2, "PriceLevelABreak2")] decimal? PriceLevelABreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak3, "PriceLevelABreak3")] decimal? PriceLevelABreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak4, "PriceLevelABreak4")] decimal? PriceLevelABreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelABreak5, "PriceLevelABreak5")] decimal? PriceLevelABreak5 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak1, "PriceLevelBBreak1")] decimal? PriceLevelBBreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak2, "PriceLevelBBreak2")] decimal? PriceLevelBBreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak3, "PriceLevelBBreak3")] decimal? PriceLevelBBreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak4, "PriceLevelBBreak4")] decimal? PriceLevelBBreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelBBreak5, "PriceLevelBBreak5")] decimal? PriceLevelBBreak5 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak1, "PriceLevelCBreak1")] decimal? PriceLevelCBreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak2, "PriceLevelCBreak2")] decimal? PriceLevelCBreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak3, "PriceLevelCBreak3")] decimal? PriceLevelCBreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak4, "PriceLevelCBreak4")] decimal? PriceLevelCBreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelCBreak5, "PriceLevelCBreak5")] decimal? PriceLevelCBreak5 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak1, "PriceLevelDBreak1")] decimal? PriceLevelDBreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak2, "PriceLevelDBreak2")] decimal? PriceLevelDBreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak3, "PriceLevelDBreak3")] decimal? PriceLevelDBreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak4, "PriceLevelDBreak4")] decimal? PriceLevelDBreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelDBreak5, "PriceLevelDBreak5")] decimal? PriceLevelDBreak5 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak1, "PriceLevelEBreak1")] decimal? PriceLevelEBreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak2, "PriceLevelEBreak2")] decimal? PriceLevelEBreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak3, "PriceLevelEBreak3")] decimal? PriceLevelEBreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak4, "PriceLevelEBreak4")] decimal? PriceLevelEBreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelEBreak5, "PriceLevelEBreak5")] decimal? PriceLevelEBreak5 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak1, "PriceLevelFBreak1")] decimal? PriceLevelFBreak1 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak2, "PriceLevelFBreak2")] decimal? PriceLevelFBreak2 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak3, "PriceLevelFBreak3")] decimal? PriceLevelFBreak3 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak4, "PriceLevelFBreak4")] decimal? PriceLevelFBreak4 { get; set; }
        [ImportExport(ImportExportAttributeName.Item_PriceLevelFBreak5, "PriceLevelFBreak5")] decimal? PriceLevelFBreak5 { get; set; }
    }

    /// <summary>
    /// A line of a sale with its sale's customer, number and date (EventRecordId: the sale's) in the sales layouts' fields: the sale's
    /// whole address in each address line (the export keeps the line of its number), its delivery status as the number of its document
    /// action, the line's account and job by number, tax code by code, the currency by its id (the export writes its code).
    /// </summary>
    public interface ISaleDetail : IEntity
    {
        int EventRecordId { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_LastName, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_FirstName, "Name2")] string Name2 { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_AddressLine1, "Address1")] string Address1 { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_AddressLine2, "Address2")] string Address2 { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_AddressLine3, "Address3")] string Address3 { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_AddressLine4, "Address4")] string Address4 { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_InvoiceNo, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_Date, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_CustomerPO, "ReferenceForCard")] string ReferenceForCard { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_DeliveryStatus, "DeliveryIntention")] int DeliveryIntention { get; set; }
        [ImportExport(ImportExportAttributeName.ItemSales_ItemNumber, "ItemNumber")] string ItemNumber { get; set; }
        [ImportExport(ImportExportAttributeName.ProfessionalSales_Date, "DetailDate")]
        [ImportExport(ImportExportAttributeName.TimeBillingSales_Date, "DetailDate")]
        DateTime? DetailDate { get; set; }
        [ImportExport(ImportExportAttributeName.TimeBillingSales_ActivityId, "ActivityId")] string ActivityId { get; set; }
        [ImportExport(ImportExportAttributeName.ItemSales_Quantity, "UnitCount")]
        [ImportExport(ImportExportAttributeName.TimeBillingSales_Units, "UnitCount")]
        decimal? UnitCount { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_Description, "Description")] string Description { get; set; }
        [ImportExport(ImportExportAttributeName.ItemSales_Price, "UnitAmount")]
        [ImportExport(ImportExportAttributeName.TimeBillingSales_Rate, "UnitAmount")]
        decimal? UnitAmount { get; set; }
        [ImportExport(ImportExportAttributeName.ItemSales_Discount, "PercentDiscount")] decimal? PercentDiscount { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_AccountNumber, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_Amount, "Amount")] decimal Amount { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_Job, "JobId")] string JobId { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_Comment, "Comment")] string Comment { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_JournalMemo, "Memo")] string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_ShippingDate, "PromisedDate")] DateTime? PromisedDate { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_TaxCode, "TaxCodeId")] string TaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_TaxAmount, "EffectiveTaxAmount")] decimal EffectiveTaxAmount { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_FreightAmount, "FreightAmount")] decimal FreightAmount { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_FreightTaxAmount, "FreightTaxAmount")] decimal FreightTaxAmount { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_CurrencyCode, "CurrencyId")] string CurrencyId { get; set; }
        [ImportExport(ImportExportAttributeName.Sales_AmountPaid, "PaidToDate")] decimal PaidToDate { get; set; }
    }

    /// <summary>A card in the card file's layout, its fields as text as the import reads them (IsVisible: the Inactive column; address lines: the whole street).</summary>
    public interface ICardDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.Card_LastName, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.Card_FirstName, "Name2")] string Name2 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CardId, "CardId")] string CardId { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Inactive, "IsVisible")] bool IsVisible { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Currency, "AssignedCurrencyId")] string AssignedCurrencyId { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Notes, "Notes")] string Notes { get; set; }
        [ImportExport(ImportExportAttributeName.Card_RecordId, "RecordId")] string RecordId { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Line1, "Address1Line1")] string Address1Line1 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Line2, "Address1Line2")] string Address1Line2 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Line3, "Address1Line3")] string Address1Line3 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Line4, "Address1Line4")] string Address1Line4 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1City, "Address1City")] string Address1City { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1State, "Address1State")] string Address1State { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Postcode, "Address1Postcode")] string Address1Postcode { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Country, "Address1Country")] string Address1Country { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Phone1, "Address1Phone01")] string Address1Phone01 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Phone2, "Address1Phone02")] string Address1Phone02 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Phone3, "Address1Phone03")] string Address1Phone03 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Fax, "Address1Fax")] string Address1Fax { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Email, "Address1Email")] string Address1Email { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Website, "Address1WebAddress")] string Address1WebAddress { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address1Salutation, "Address1Salutation")] string Address1Salutation { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Line1, "Address2Line1")] string Address2Line1 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Line2, "Address2Line2")] string Address2Line2 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Line3, "Address2Line3")] string Address2Line3 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Line4, "Address2Line4")] string Address2Line4 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2City, "Address2City")] string Address2City { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2State, "Address2State")] string Address2State { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Postcode, "Address2Postcode")] string Address2Postcode { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Country, "Address2Country")] string Address2Country { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Phone1, "Address2Phone01")] string Address2Phone01 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Phone2, "Address2Phone02")] string Address2Phone02 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Phone3, "Address2Phone03")] string Address2Phone03 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Fax, "Address2Fax")] string Address2Fax { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Email, "Address2Email")] string Address2Email { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Website, "Address2WebAddress")] string Address2WebAddress { get; set; }
        [ImportExport(ImportExportAttributeName.Card_Address2Salutation, "Address2Salutation")] string Address2Salutation { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CustomList1, "CustomList1")] string CustomList1 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CustomList2, "CustomList2")] string CustomList2 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CustomList3, "CustomList3")] string CustomList3 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CustomField1, "CustomField1")] string CustomField1 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CustomField2, "CustomField2")] string CustomField2 { get; set; }
        [ImportExport(ImportExportAttributeName.Card_CustomField3, "CustomField3")] string CustomField3 { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_BillingRate, "BillingRate")]
        [ImportExport(ImportExportAttributeName.EmployeeCard_BillingRate, "BillingRate")]
        string BillingRate { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_PaymentIsDue, "PaymentType")]
        [ImportExport(ImportExportAttributeName.SupplierCard_PaymentIsDue, "PaymentType")]
        string PaymentType { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_DiscountDays, "NumberOfDaysForDiscount")]
        [ImportExport(ImportExportAttributeName.SupplierCard_DiscountDays, "NumberOfDaysForDiscount")]
        string NumberOfDaysForDiscount { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_BalanceDueDays, "NumberOfDaysForBalanceDue")]
        [ImportExport(ImportExportAttributeName.SupplierCard_BalanceDueDays, "NumberOfDaysForBalanceDue")]
        string NumberOfDaysForBalanceDue { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_EarlyPaymentDiscount, "DiscountForEarlyPayment")]
        [ImportExport(ImportExportAttributeName.SupplierCard_EarlyPaymentDiscount, "DiscountForEarlyPayment")]
        string DiscountForEarlyPayment { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_LatePaymentCharge, "ChargeForLatePayment")] string ChargeForLatePayment { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_TaxCode, "TaxCodeId")]
        [ImportExport(ImportExportAttributeName.SupplierCard_TaxCode, "TaxCodeId")]
        string TaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_FreightTaxCode, "FreightTaxCodeId")]
        [ImportExport(ImportExportAttributeName.SupplierCard_FreightTaxCode, "FreightTaxCodeId")]
        string FreightTaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_UseCustomerTaxCode, "UseTaxCode")]
        [ImportExport(ImportExportAttributeName.SupplierCard_UseSupplierTaxCode, "UseTaxCode")]
        string UseTaxCode { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_TaxIdNumber, "TaxIDNumber")]
        [ImportExport(ImportExportAttributeName.SupplierCard_TaxIdNumber, "TaxIDNumber")]
        string TaxIDNumber { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_VolumeDiscount, "VolumeDiscountRate")]
        [ImportExport(ImportExportAttributeName.SupplierCard_VolumeDiscount, "VolumeDiscountRate")]
        string VolumeDiscountRate { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_ABN, "ABNNumber")]
        [ImportExport(ImportExportAttributeName.SupplierCard_ABN, "ABNNumber")]
        string ABNNumber { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_ABNBranch, "ABNBranch")]
        [ImportExport(ImportExportAttributeName.SupplierCard_ABNBranch, "ABNBranch")]
        string ABNBranch { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_IncomeAccount, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_PriceLevel, "PriceLevelId")] string PriceLevelId { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_InvoiceLayout, "LayoutType")]
        [ImportExport(ImportExportAttributeName.SupplierCard_PurchaseLayout, "LayoutType")]
        string LayoutType { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_InvoiceDelivery, "DeliveryType")]
        [ImportExport(ImportExportAttributeName.SupplierCard_PurchaseDelivery, "DeliveryType")]
        string DeliveryType { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_PrintedForm, "PrintedForm")]
        [ImportExport(ImportExportAttributeName.SupplierCard_PrintedForm, "PrintedForm")]
        string PrintedForm { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_Memo, "Memo")]
        [ImportExport(ImportExportAttributeName.SupplierCard_Memo, "Memo")]
        string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_PaymentMethod, "PaymentMethodId")] string PaymentMethodId { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_PaymentNotes, "PaymentNotes")] string PaymentNotes { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_BSB, "BankNumber")]
        [ImportExport(ImportExportAttributeName.SupplierCard_BSB, "BankNumber")]
        [ImportExport(ImportExportAttributeName.EmployeeCard_BSB, "BankNumber")]
        string BankNumber { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_BankAccountNumber, "AccountNumber")]
        [ImportExport(ImportExportAttributeName.SupplierCard_BankAccountNumber, "AccountNumber")]
        [ImportExport(ImportExportAttributeName.EmployeeCard_BankAccountNumber, "AccountNumber")]
        string AccountNumber { get; set; }
        [ImportExport(ImportExportAttributeName.CustomerCard_BankAccountName, "AccountName")]
        [ImportExport(ImportExportAttributeName.SupplierCard_BankAccountName, "AccountName")]
        [ImportExport(ImportExportAttributeName.EmployeeCard_BankAccountName, "AccountName")]
        string AccountName { get; set; }
        [ImportExport(ImportExportAttributeName.SupplierCard_CostPerHour, "CostPerHour")]
        [ImportExport(ImportExportAttributeName.EmployeeCard_CostPerHour, "CostPerHour")]
        string CostPerHour { get; set; }
        [ImportExport(ImportExportAttributeName.SupplierCard_RemittanceMethod, "RemittanceMethod")] string RemittanceMethod { get; set; }
        [ImportExport(ImportExportAttributeName.SupplierCard_RemittanceAddress, "RemittanceAddress")] string RemittanceAddress { get; set; }
        [ImportExport(ImportExportAttributeName.SupplierCard_ReportTaxablePayments, "ReportTaxablePayments")] string ReportTaxablePayments { get; set; }
        [ImportExport(ImportExportAttributeName.SupplierCard_StatementText, "Detail1")]
        [ImportExport(ImportExportAttributeName.EmployeeCard_StatementText, "Detail1")]
        string Detail1 { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_PaymentMethod, "EmployeePaymentMethod")] string EmployeePaymentMethod { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_BankAccounts, "NumberOfBankAccounts")] string NumberOfBankAccounts { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_BankValue, "BankValue")] string BankValue { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_BankValueType, "BankValueType")] string BankValueType { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_TaxFileNumber, "TaxFileNumber")] string TaxFileNumber { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_DateOfBirth, "DateOfBirth")] string DateOfBirth { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_Gender, "EmployeeGender")] string EmployeeGender { get; set; }
        [ImportExport(ImportExportAttributeName.EmployeeCard_StartDate, "StartDate")] string StartDate { get; set; }
    }

    /// <summary>A contact log entry with its card's name and card ID, as the contact log export lays it out (the time spent in minutes).</summary>
    public interface IContactLogDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.ContactLog_LastName, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_FirstName, "Name2")] string Name2 { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_CardId, "CardId")] string CardId { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_RecordId, "RecordId")] int RecordId { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_Contact, "ContactName")] string ContactName { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_Date, "ContactDate")] DateTime ContactDate { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_Notes, "Notes")] string Notes { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_ElapsedTime, "ElapseTime")] int ElapseTime { get; set; }
        [ImportExport(ImportExportAttributeName.ContactLog_RecontactDate, "NextContactDate")] DateTime? NextContactDate { get; set; }
    }

    /// <summary>A line of a bill with its bill's supplier, number and date (EventRecordId: the bill's).</summary>
    /// <summary>
    /// A line of a purchase with its purchase's supplier, number and date (EventRecordId: the purchase's; PurchaseStatus: B for a bill) in
    /// the purchases layouts' fields, written as a sale's line is.
    /// </summary>
    public interface IPurchaseDetail : IEntity
    {
        int EventRecordId { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_LastName, "Name")] string Name { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_FirstName, "Name2")] string Name2 { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_AddressLine1, "Address1")] string Address1 { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_AddressLine2, "Address2")] string Address2 { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_AddressLine3, "Address3")] string Address3 { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_AddressLine4, "Address4")] string Address4 { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_PurchaseNo, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_Date, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_SupplierInvoiceNo, "ReferenceForCard")] string ReferenceForCard { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_DeliveryStatus, "DeliveryIntention")] int DeliveryIntention { get; set; }
        [ImportExport(ImportExportAttributeName.ItemPurchases_ItemNumber, "ItemNumber")] string ItemNumber { get; set; }
        [ImportExport(ImportExportAttributeName.ProfessionalPurchases_Date, "DetailDate")] DateTime? DetailDate { get; set; }
        [ImportExport(ImportExportAttributeName.ItemPurchases_Quantity, "UnitCount")] decimal? UnitCount { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_Description, "Description")] string Description { get; set; }
        [ImportExport(ImportExportAttributeName.ItemPurchases_Price, "UnitAmount")] decimal? UnitAmount { get; set; }
        [ImportExport(ImportExportAttributeName.ItemPurchases_Discount, "PercentDiscount")] decimal? PercentDiscount { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_AccountNumber, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_Amount, "Amount")] decimal Amount { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_Job, "JobId")] string JobId { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_Comment, "Comment")] string Comment { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_JournalMemo, "Memo")] string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_ShippingDate, "PromisedDate")] DateTime? PromisedDate { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_TaxCode, "TaxCodeId")] string TaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_TaxAmount, "EffectiveTaxAmount")] decimal EffectiveTaxAmount { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_FreightAmount, "FreightAmount")] decimal FreightAmount { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_FreightTaxAmount, "FreightTaxAmount")] decimal FreightTaxAmount { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_CurrencyCode, "CurrencyId")] string CurrencyId { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_AmountPaid, "PaidToDate")] decimal PaidToDate { get; set; }
        [ImportExport(ImportExportAttributeName.Purchases_PurchaseStatus, "PurchaseStatus")] string PurchaseStatus { get; set; }
    }

    /// <summary>
    /// A timesheet entry in the timesheet layout's fields: its employee's and customer's names and card IDs, the payroll category by its
    /// name, the job by number, its date, hours and notes.
    /// </summary>
    public interface ITimeSheetDetail : IEntity
    {
        [ImportExport(ImportExportAttributeName.Timesheet_LastName, "LastName")] string LastName { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_FirstName, "FirstName")] string FirstName { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_EmployeeCardId, "EmployeeCardId")] string EmployeeCardId { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_PayrollCategory, "PayrollCategory")] string PayrollCategory { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_Job, "Job")] string Job { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_CustomerLastName, "CustomerLastName")] string CustomerLastName { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_CustomerFirstName, "CustomerFirstName")] string CustomerFirstName { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_CustomerCardId, "CustomerCardId")] string CustomerCardId { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_Notes, "Notes")] string Notes { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_Date, "Date")] DateTime Date { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_Units, "Units")] decimal Units { get; set; }
        [ImportExport(ImportExportAttributeName.Timesheet_StartStopTime, "StartStopTime")] string StartStopTime { get; set; }
    }

    /// <summary>
    /// A line of a spend money transaction with its transaction's account, payee and date (EventRecordId: the transaction's) in the spend
    /// money layout's fields: accounts by number as the import reads them, the payee's name, the whole address in each address line, the
    /// line's tax code by code, the remittance status as the number of its document action. A line's fields are those the export clears
    /// on the transaction's own row (allocation account, job, tax code and tax): no description.
    /// </summary>
    public interface ICashPaymentDetail : IEntity
    {
        int EventRecordId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_AccountId, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_ChequeNumber, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Date, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_LastName, "LastName")] string LastName { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_FirstName, "FirstName")] string FirstName { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Address1, "Address1")] string Address1 { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Address2, "Address2")] string Address2 { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Address3, "Address3")] string Address3 { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Address4, "Address4")] string Address4 { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Memo, "Memo")] string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_AllocationAccountId, "AllocationAccountId")] string AllocationAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_Amount, "Amount")] decimal? Amount { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_JobId, "JobId")] string JobId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_TaxCodeId, "TaxCodeId")] string TaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_TaxAmount, "EffectiveTaxAmount")] decimal? EffectiveTaxAmount { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_CurrencyCode, "CurrencyId")] string CurrencyId { get; set; }
        [ImportExport(ImportExportAttributeName.CashPayment_DeliveryStatus, "DeliveryIntention")] int DeliveryIntention { get; set; }
    }

    /// <summary>A line of a receive money transaction with its transaction's account, payer and date (EventRecordId: the transaction's), written as a spend money line is.</summary>
    public interface ICashReceiptDetail : IEntity
    {
        int EventRecordId { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_AccountId, "AccountId")] string AccountId { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_EventId, "EventId")] string EventId { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_Date, "DateOccurred")] DateTime DateOccurred { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_LastName, "LastName")] string LastName { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_FirstName, "FirstName")] string FirstName { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_Memo, "Memo")] string Memo { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_AllocationAccountId, "AllocationAccountId")] string AllocationAccountId { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_Amount, "Amount")] decimal? Amount { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_JobId, "JobId")] string JobId { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_TaxCodeId, "TaxCodeId")] string TaxCodeId { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_TaxAmount, "EffectiveTaxAmount")] decimal? EffectiveTaxAmount { get; set; }
        [ImportExport(ImportExportAttributeName.CashReceipt_CurrencyCode, "CurrencyId")] string CurrencyId { get; set; }
    }
}
