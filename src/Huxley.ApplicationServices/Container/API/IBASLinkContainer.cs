/*
 * Exposes, get-only, the company with its preferences and accounting properties, and lists of all
 * accounts, postable accounts and tax codes. It also holds optional from-dates for GST, WET and
 * LCT, FTC, withholding and account activity, plus a report date. The GST, payroll category and
 * account transaction reports are labelled D0, D1, D2, D3, D4 and D6, alongside a flag for payroll
 * categories produced with zero activity.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.Reporting;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The settings, lists, dates and reports a BAS link export is made from.</summary>
    public interface IBASLinkContainer : IObjectContainer
    {
        IAccountingProperties AccountingProperties { get; }
        IIntCompanyPreferences Preferences { get; }
        ICompany Company { get; }
        IList<IAccount> AccountList { get; }
        IList<IAccount> PostableAccountList { get; }
        IList<ITaxCode> TaxCodeList { get; }
        DateTime? GSTFromDate { get; }
        DateTime? WetLctFromDate { get; }
        DateTime? FTCFromDate { get; }
        DateTime? WithholdingFromDate { get; }
        DateTime? AccountActivityFromDate { get; }
        DateTime? ReportDate { get; }
        bool AllPayrollCategoriesProducedWithZeroActivity { get; }
        IGSTReport D0GSTReport { get; }
        IGSTReport D1GSTReport { get; }
        IPayrollCategoriesReport D2PayrollCategoriesReport { get; }
        IAccountTransactionsReport D3AcctTransactionsReport { get; }
        IGSTReport D4GSTReport { get; }
        IAccountTransactionsReport D6AcctTransactionsReport { get; }
    }
}
