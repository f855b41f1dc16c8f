// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities), its journal part: general journal entries (general accounting
// events) and their lines, labelled with the fields of the general journal and transaction journal import layouts.
// Their instances are the generic entity stand-in (GenericEntity).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A general journal entry: debits and credits to accounts that balance.</summary>
    [ImportExport(ImportExportAttributeName.GeneralJournal_EventId, "EventId")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_DateOccurred, "DateOccurred")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_Memo, "Memo")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_BasReportType, "BasReportType")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_Inclusive, "Inclusive")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_AccountId, "AccountId", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.GeneralJournal_Amount, "Amount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_AmountForeign, "AmountForeign")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_IsCredit, "IsCredit")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_ExDebitAmount, "ExDebitAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_InDebitAmount, "InDebitAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_ExCreditAmount, "ExCreditAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_InCreditAmount, "InCreditAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_JobId, "JobId")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_Description, "Description")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_TaxCodeId, "TaxCodeId")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_NonGSTAmount, "NonGSTAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_EffectiveTaxAmount, "EffectiveTaxAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_EffectiveTaxAmountForeign, "EffectiveTaxAmountForeign")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_ImportDutyAmount, "ImportDutyAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_LCTAmount, "LCTAmount")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_CurrencyCode, "CurrencyCode")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_ExchangeRate, "ExchangeRate")]
    [ImportExport(ImportExportAttributeName.GeneralJournal_CategoryId, "CategoryId")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_EventId, "EventId")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_DateOccurred, "DateOccurred")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_IsYearEndAdjustment, "IsYearEndAdjustment")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_Memo, "Memo")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_AccountId, "AccountId", IsMandatory = true)]
    [ImportExport(ImportExportAttributeName.TransactionJournal_Amount, "Amount")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_IsCredit, "IsCredit")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_InDebitAmount, "InDebitAmount")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_InCreditAmount, "InCreditAmount")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_JobId, "JobId")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_Description, "Description")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_CurrencyId, "CurrencyId")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_Rate, "Rate")]
    [ImportExport(ImportExportAttributeName.TransactionJournal_CategoryId, "CategoryId")]
    public interface IGeneralAccountingEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        bool DateOccurredIs13Period { get; set; }
        string Memo { get; set; }
        int? CategoryId { get; set; }
        IDictionary<string, PropertyObject> Properties { get; }
        IList<IGeneralAccountingEventLine> Lines { get; }
    }

    /// <summary>A journal line: an amount debited or credited to an account, with its job and tax.</summary>
    public interface IGeneralAccountingEventLine : IBusinessObject
    {
        int? AccountId { get; set; }
        int? JobId { get; set; }
        string Description { get; set; }
        bool IsCredit { get; set; }
        IMutableAmount Amount { get; }
        decimal? AmountForeign { get; set; }
        ITaxTransaction TaxTransaction { get; set; }
    }
}
