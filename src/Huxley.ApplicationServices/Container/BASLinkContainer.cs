using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.Reporting;
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  /// <summary>
  /// Container class for the BASInformationWrapper and Reports Wrapper
  /// </summary>
  [Serializable]
  public class BASLinkContainer : IBASLinkContainer
  {
    /// <summary>
    /// Gets the company settings entity.
    /// </summary>
    /// <value>The company settings entity.</value>
    public IIntCompanySettings CompanySettings { get; internal set; }

    /// <summary>
    /// Gets the accounting properties entity.
    /// </summary>
    /// <value>The accounting properties entity.</value>
    public IAccountingProperties AccountingProperties { get; internal set; }

    /// <summary>
    /// Gets the preferences entity.
    /// </summary>
    /// <value>The preferences entity.</value>
    public IIntCompanyPreferences Preferences { get; internal set; }

    /// <summary>
    /// Gets the company entity.
    /// </summary>
    /// <value>The company entity.</value>
    public ICompany Company { get; internal set; }

    /// <summary>
    /// Gets the account list.
    /// </summary>
    /// <value>The account list.</value>
    public IList<IAccount> AccountList { get; internal set; }

    /// <summary>
    /// Gets the postable account list.
    /// </summary>
    /// <value>The postable account list.</value>
    public IList<IAccount> PostableAccountList
    {
      // This builds a new list on every read, keeping only postable accounts in their order in
      // AccountList. Changes to the returned list do not touch AccountList, and changes to
      // AccountList show up on the next read. An empty AccountList gives an empty list, and a null
      // AccountList makes Where throw ArgumentNullException.
      get { return AccountList.Where(x => x.IsPostable).ToList(); }
    }

    /// <summary>
    /// Gets the tax code list.
    /// </summary>
    /// <value>The tax code list.</value>
    public IList<ITaxCode> TaxCodeList { get; internal set; }

    /// <summary>
    /// Gets the Payroll category list for wages.
    /// </summary>
    public IList<IWagesPayrollCategory> WagesPayrollCategoryList { get; internal set; }

    /// <summary>
    /// Gets the Payroll category list for deductions.
    /// </summary>
    public IList<IDeductionPayrollCategory> DeductionPayrollCategoryList { get; internal set; }

    /// <summary>
    /// Gets the Payroll category list for deduction before tax.
    /// </summary>
    public IList<ISuperannuationDeductionBeforeTaxPayrollCategory> SuperannuationDeductionBeforeTaxPayrollCategoryList { get; internal set; }

    /// <summary>
    /// Gets the Payroll category list for taxes.
    /// </summary>
    public IList<ITaxPayrollCategory> TaxPayrollCategoryList { get; internal set; }

    /// <summary>
    /// Gets the Payroll category activity list for wages.
    /// </summary>
    public List<IPayrollCategoryReportActivity> SalaryWageActivity { get; internal set; }

    /// <summary>
    /// Gets the Payroll category activity list for deduction.
    /// </summary>
    public List<IPayrollCategoryReportActivity> DeductionActivity { get; internal set; }

    /// <summary>
    /// Gets the Payroll category activity list for superannuation.
    /// </summary>
    public List<IPayrollCategoryReportActivity> SuperannuationActivity { get; internal set; }

    /// <summary>
    /// Gets the Payroll category activity list for taxes.
    /// </summary>
    public List<IPayrollCategoryReportActivity> TaxActivity { get; internal set; }

    /// <summary>
    /// Gets the GST from date.
    /// </summary>
    public DateTime? GSTFromDate { get; internal set; }

    /// <summary>
    /// Gets the wet from date.
    /// </summary>
    public DateTime? WetLctFromDate { get; internal set; }

    /// <summary>
    /// Gets the FTC from date.
    /// </summary>
    public DateTime? FTCFromDate { get; internal set; }

    /// <summary>
    /// Gets withholding tax date.
    /// </summary>
    public DateTime? WithholdingFromDate { get; internal set; }

    /// <summary>
    /// Gets account activity date.
    /// </summary>
    public DateTime? AccountActivityFromDate { get; internal set; }

    /// <summary>
    /// Gets the report date.
    /// </summary>
    public DateTime? ReportDate { get; internal set; }

    /// <summary>
    /// Gets whether all payroll categories produced zero activity.
    /// </summary>
    public bool AllPayrollCategoriesProducedWithZeroActivity { get; internal set; }

    /// <summary>
    /// The D0 GST report
    /// </summary>
    public IGSTReport D0GSTReport { get; internal set; }

    /// <summary>
    /// The D1 GST report
    /// </summary>
    public IGSTReport D1GSTReport { get; internal set; }

    /// <summary>
    /// The D2 payroll categories report
    /// </summary>
    public IPayrollCategoriesReport D2PayrollCategoriesReport { get; internal set; }

    /// <summary>
    /// The D3 account transactions report
    /// </summary>
    public IAccountTransactionsReport D3AcctTransactionsReport { get; internal set; }

    /// <summary>
    /// The D4 GST report
    /// </summary>
    public IGSTReport D4GSTReport { get; internal set; }

    /// <summary>
    /// The D6 account transactions report
    /// </summary>
    public IAccountTransactionsReport D6AcctTransactionsReport { get; internal set; }    
  }
}
