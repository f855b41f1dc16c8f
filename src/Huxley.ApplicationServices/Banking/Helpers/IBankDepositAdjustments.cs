/*
 * Contract for the state a bank deposit screen edits for two entries recorded with the deposit: a
 * fee and an adjustment. Each has its own amount, event id, date, memo, category, account (expense
 * for the fee, income for the adjustment), job and tax transaction, plus a flag for whether its
 * section is validated. AdjustmentsAccountId, FeeCPEId and AdjustmentCREId are read-only here.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>The bank fee (a spend money) and the adjustment (a receive money) recorded with a bank deposit, as the screen edits them.</summary>
    public interface IBankDepositAdjustments : IHelperObjectBase
    {
        int AdjustmentsAccountId { get; }
        IMutableAmount FeeAmount { get; set; }
        string FeeEventId { get; set; }
        DateTime FeeDateOccurred { get; set; }
        string FeeMemo { get; set; }
        string FeeText01 { get; set; }
        int? FeeCategoryId { get; set; }
        bool ValidateFeesSection { get; set; }
        int? ExpenseAccountId { get; set; }
        int? FeeJobId { get; set; }
        ITaxTransaction FeeTaxTransaction { get; set; }
        int? FeeCPEId { get; }
        IMutableAmount AdjustmentAmount { get; set; }
        string AdjustmentEventId { get; set; }
        DateTime AdjustmentDateOccurred { get; set; }
        string AdjustmentMemo { get; set; }
        int? AdjustmentCategoryId { get; set; }
        int? IncomeAccountId { get; set; }
        ITaxTransaction AdjustmentTaxTransaction { get; set; }
        int? AdjustmentJobId { get; set; }
        bool ValidateAdjustmentSection { get; set; }
        int? AdjustmentCREId { get; }
    }
}
