/*
 * Validates the fields of each activity slip record before import. Each field has a rule
 * registered in AddImportRules, and many rules read other columns of the same record through
 * GetRecordValue and look up the activity by its identifier. Whether that activity is chargeable
 * decides if charge-related fields are required, allowed or must stay at zero. The employee or
 * supplier check runs once per record, guarded by BEmployeeValidated, which OnAfterFetchRecord
 * clears. GetCards narrows candidate cards by name, then record id, then card identifier. Many
 * rules rewrite the field through ref: they default blanks, truncate long text or clear a rejected
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ApplicationServices.Validation;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
  /// <summary>
  ///  Activity Slip import service
  /// </summary>
  [RegisterProfiledType(typeof(IActivitySlipImportService), ProductCode.Standard, ComplianceRegion.Australia)]
  public class ActivitySlipImportService : ImportService<IActivitySlip, IActivitySlipService>, IActivitySlipImportService
  {
    #region Members

    /// <summary>
    /// Column keys used both to register each rule against a property and to read other columns of
    /// the current record through GetRecordValue, so they must match the property names the base
    /// import exposes.
    /// </summary>
    private const string PROPERTY_NAME = "Name";
    private const string PROPERTY_NAME2 = "Name2";
    private const string PROPERTY_CARD_ID = "CardId";
    private const string PROPERTY_RECORD_ID = "RecordId";
    private const string PROPERTY_SLIP_ID = "SlipId";
    private const string PROPERTY_DATE = "Date";
    private const string PROPERTY_CUSTNAME = "CustName";
    private const string PROPERTY_CUSTNAME2 = "CustName2";
    private const string PROPERTY_ACTIVITY_ID = "ActivityId";
    private const string PROPERTY_UNITS = "Units";
    private const string PROPERTY_NOTES = "Notes";
    private const string PROPERTY_ADJUSTMENT_UNITS = "AdjustmentUnits";
    private const string PROPERTY_ALREADYBILLED_UNITS = "AlreadyBilledUnits";
    private const string PROPERTY_RATE = "Rate";
    private const string PROPERTY_ADJUSTMENT_DOLLARS = "AdjustmentDollars";
    private const string PROPERTY_ALREADYBILLED_DOLLARS = "AlreadyBilledDollars";
    private const string PROPERTY_STARTTIME = "StartTime";
    private const string PROPERTY_STOPTIME = "StopTime";
    private const string PROPERTY_JOB = "Job";
    private const string PROPERTY_PAYROLL_CATEGORY = "PayrollCategory";
    /// <summary>
    /// Per-record flag: true once the employee or supplier on the current record has resolved to
    /// exactly one card. It lets the identification rule, registered on four columns, skip the card
    /// lookup after its first success for that record.
    /// </summary>
    private bool BEmployeeValidated;
    #endregion

    #region Constructor

    /// <summary>
    /// Duplicate records are rejected. Identification is accepted by record id, card identifier or
    /// exact contact name, the same three modes GetRequiredProperties maps to a required column.
    /// </summary>
    public ActivitySlipImportService(ICompanyFile cf)
      : base(cf)
    {
      AcceptableMode = DuplicateCheckMode.Reject;
      AcceptableIdentifyBy = (IdentifyBy.GetRecordById | IdentifyBy.GetRecordByCardIdentification | IdentifyBy.GetRecordByContactNameExactMatch);
    }

    #endregion

    #region Protected Methods

    protected override IEntityFormatter<IActivitySlip> GetFormatter()
    {
      // The formatter receives the company file and the base cache, so formatting and validation
      // read the same company data.
      return new ActivitySlipFormatter(CompanyFile, Cache);
    }

    protected override IActivitySlip GetItem(ImportSettings settings)
    {
      return null;
    }

    public override IEnumerable<IImportExportPropertyInfo> GetProperties()
    {
      // Narrows the base property list to those whose attribute carries the "ActivitySlip_"
      // prefix.
      return base.GetProperties().Where(x => x.Attribute.StartsWith("ActivitySlip_"));
    }

    protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
    {
      // Each identification mode requires the one column it matches on: CardId for card
      // identification, Name for exact name match, RecordId for record id. Any other mode adds no
      // required column.
      switch (identifyBy)
      {
        case IdentifyBy.GetRecordByCardIdentification:
          return new string []
          {
            PROPERTY_CARD_ID,
          };
        case IdentifyBy.GetRecordByContactNameExactMatch:
          return new string[]
          {
            PROPERTY_NAME
        };
      case IdentifyBy.GetRecordById:
          return new string[]
          {
            PROPERTY_RECORD_ID
        };
        default:
          return Enumerable.Empty<string>();
      }
    }

    protected override void OnAfterFetchRecord()
    {
      // Clearing the flag before the base handler runs makes the employee or supplier check start
      // again on every fetched record. Without it, a match on the first record would let every
      // later record through.
      BEmployeeValidated = false;
      base.OnAfterFetchRecord();
    }
    protected override void AddImportRules()
    {
      // The identification rule is attached to all four identification columns. Its body does the
      // lookup only for the column that drives the current IdentifyBy mode. Identification and
      // customer failures are errors, while most other fields only raise warnings.
      ImportValidationManager.AddImportRule(ValidationActivitySlipEmployeeSupplierDetails, Severity.Error, PROPERTY_NAME);
      ImportValidationManager.AddImportRule(ValidationActivitySlipEmployeeSupplierDetails, Severity.Error, PROPERTY_NAME2);
      ImportValidationManager.AddImportRule(ValidationActivitySlipEmployeeSupplierDetails, Severity.Error, PROPERTY_CARD_ID);
      ImportValidationManager.AddImportRule(ValidationActivitySlipEmployeeSupplierDetails, Severity.Error, PROPERTY_RECORD_ID);
      ImportValidationManager.AddImportRule(ValidationActivitySlipCustomer, Severity.Error, PROPERTY_CUSTNAME);


      ImportValidationManager.AddImportRule(ValidationActivitySlipSlipID, Severity.Warning, PROPERTY_SLIP_ID);
      ImportValidationManager.AddImportRule(ValidationActivitySlipDate, Severity.Error, PROPERTY_DATE);
      ImportValidationManager.AddImportRule(ValidationActivitySlipActivityId, Severity.Error, PROPERTY_ACTIVITY_ID);
      ImportValidationManager.AddImportRule(ValidationActivitySlipUnits, Severity.Error, PROPERTY_UNITS);
      ImportValidationManager.AddImportRule(ValidationActivitySlipNotes, Severity.Warning, PROPERTY_NOTES);
      ImportValidationManager.AddImportRule(ValidationActivitySlipAdjustmentUnits, Severity.Warning, PROPERTY_ADJUSTMENT_UNITS);
      ImportValidationManager.AddImportRule(ValidationActivitySlipAlreadyBilledUnits, Severity.Warning, PROPERTY_ALREADYBILLED_UNITS);
      ImportValidationManager.AddImportRule(ValidationActivitySlipRate, Severity.Warning, PROPERTY_RATE);
      ImportValidationManager.AddImportRule(ValidationActivitySlipAdjustmentDollars, Severity.Warning, PROPERTY_ADJUSTMENT_DOLLARS);
      ImportValidationManager.AddImportRule(ValidationActivitySlipAlreadyBilledDollars, Severity.Warning, PROPERTY_ALREADYBILLED_DOLLARS);
      ImportValidationManager.AddImportRule(ValidationActivitySlipStartTime, Severity.Warning, PROPERTY_STARTTIME);
      ImportValidationManager.AddImportRule(ValidationActivitySlipStopTime, Severity.Warning, PROPERTY_STOPTIME);
      ImportValidationManager.AddImportRule(ValidationActivitySlipJob, Severity.Warning, PROPERTY_JOB);
      ImportValidationManager.AddImportRule(ValidationActivitySlipPayrollCategory, Severity.Warning, PROPERTY_PAYROLL_CATEGORY);
    }

    #endregion

    #region Import Validation

    private bool ValidationActivitySlipEmployeeSupplierDetails(ref string value, ImportRuleArgs e)
    {
      // Rules attached to the other identification columns pass at once. If IdentifyBy matches
      // none of these cases, every column's rule reaches the check below, and the flag keeps the
      // lookup to a single run.
      switch (IdentifyBy)
      {
        case IdentifyBy.GetRecordByContactNameExactMatch:
          if (e.Rule.PropertyName != PROPERTY_NAME)
            return true;
          break;
        case IdentifyBy.GetRecordByCardIdentification:
          if (e.Rule.PropertyName != PROPERTY_CARD_ID)
            return true;
          break;
        case IdentifyBy.GetRecordById:
          if (e.Rule.PropertyName != PROPERTY_RECORD_ID)
            return true;
          break;
      }
      // All four identification columns are read whatever the mode, because GetCards combines
      // surname, first name, record id and card identifier to narrow the match.
      if (BEmployeeValidated == false)
      {
        //Get the values from the record to run the correct validation set.
        string lastname = GetRecordValue(PROPERTY_NAME, e.RecordIndex, "");
        string firstname = GetRecordValue(PROPERTY_NAME2, e.RecordIndex, "");
        string cardid = GetRecordValue(PROPERTY_CARD_ID, e.RecordIndex, "");
        string recordid = GetRecordValue(PROPERTY_RECORD_ID, e.RecordIndex, "");
        // Both employee and supplier cards are candidates here, unlike the payroll category rule,
        // which looks only at employees.
        IList<IIntCard> emp = GetCards(new CardType[] { CardType.Employee, CardType.Supplier }, lastname, firstname, cardid, recordid.ToInteger());

        if (IdentifyBy == IdentifyBy.GetRecordByContactNameExactMatch) // use name for exact match.
        {
          if (!string.IsNullOrEmpty(lastname))
          {
            // With exact name matching, a surname over 50 characters fails before the match count
            // is checked. A blank surname fails only when card id, record id and first name are
            // also blank.
            if (lastname.Length > 50)
            {
              e.Result.Code = ValidationCodes.ImportEmployeeSurnameLength;
              return false;
            }
          }
          else // both names and card id blank
          {
            if (string.IsNullOrEmpty(cardid) && string.IsNullOrEmpty(recordid) && string.IsNullOrEmpty(firstname))
            {
              e.Result.Code = ValidationCodes.ImportEmployeeStrNameAndIdEmpty;
              return false;
            }
          }
        }
        // In card identification mode, and in record id mode below, the record fails only when all
        // four identification columns are blank. Each mode reports its own code.
        if (IdentifyBy == IdentifyBy.GetRecordByCardIdentification && string.IsNullOrEmpty(cardid) && string.IsNullOrEmpty(recordid) && string.IsNullOrEmpty(lastname) && string.IsNullOrEmpty(firstname)) //everything is blank then can't match the card id identification
        {
          e.Result.Code = ValidationCodes.ImportEmployeeStrCardIdentificationEmpty;
          return false;
        }

        if (IdentifyBy == IdentifyBy.GetRecordById && string.IsNullOrEmpty(recordid) && string.IsNullOrEmpty(cardid) && string.IsNullOrEmpty(lastname) && string.IsNullOrEmpty(firstname))
        {
          e.Result.Code = ValidationCodes.ImportEmployeeStrIdOrCardIdentificationEmpty;
          return false;
        }
        // No matching card reuses the "name and id empty" code. For example, a surname that
        // matches no employee or supplier ends here, because GetCards returns an empty list.
        if (emp.Count == 0)
        {
          e.Result.Code = ValidationCodes.ImportEmployeeStrNameAndIdEmpty;
          return false;
        }
        // More than one candidate is rejected. For example, two employees with the same surname
        // and first name, and no record id or card id to tell them apart, give a count of 2.
        if (emp.Count > 1)
        {
          e.Result.Code = ValidationCodes.ImportEmployeeMultipleMatched;
          return false;
        }

        // Set only after every check passes, so a failed record still gets the full lookup on any
        // other identification column whose rule reaches this point.
        BEmployeeValidated = true;
      }


      return true;
    }

    private bool ValidationActivitySlipSlipID(ref string value, ImportRuleArgs e)
    {
      // A slip id over 13 characters is cleared through ref and warned: a 14-character id becomes
      // blank. A blank id is also warned, as missing.
      if (!string.IsNullOrEmpty(value))
      {
        if (value.Length > 13)
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipIDExceedMaximumLength;
          return false;
        }

      }
      else
      {
        e.Result.Code = ValidationCodes.ImportActivitySlipIDMissing;
        return false;
      }
      return true;
    }

    private bool ValidationActivitySlipDate(ref string value, ImportRuleArgs e)
    {
      // A blank date takes today's date as returned by DateUtility.TodayForServices, written back
      // as a string. A non-blank date is only checked with DateTime.TryParse, using the current
      // culture, and is left as entered.
      if (string.IsNullOrEmpty(value))
      {
        value = DateUtility.TodayForServices().ToString();
      }
      else
      {
        DateTime tempDate;
        bool isValidDateTime = DateTime.TryParse(value, out tempDate);
        if (!isValidDateTime)
        {
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidDate;
          return false;
        }
      }
      return true;
    }

    private bool ValidationActivitySlipCustomer(ref string value, ImportRuleArgs e)
    {
      // Customer surname, first name and the slip's activity are read together, because the length
      // limits and the blank-customer errors apply only when the activity exists and is
      // chargeable.
      string customerName = GetRecordValue(PROPERTY_CUSTNAME, e.RecordIndex, "");
      string customerFirstName = GetRecordValue(PROPERTY_CUSTNAME2, e.RecordIndex, "");
      string activityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");     
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(activityId);
      if (!string.IsNullOrEmpty(customerName))
      {

        // For example, a 51-character surname on a chargeable activity fails on length. On a
        // non-chargeable or unknown activity, the same surname skips the length checks and goes
        // straight to the card lookup.
        if (activity != null && (customerName.Length > 50) && activity.Chargeable)
        {
          e.Result.Code = ValidationCodes.ImportActivitySlipCustomerExceedLength;
          return false;
        }
        else if (!string.IsNullOrEmpty(customerFirstName) && activity != null && (activity.Chargeable && customerFirstName.Length > 20))
        {
          e.Result.Code = ValidationCodes.ImportActivitySlipCustomerFirstnameExceedLength;
          return false;
        }
        else
        {
          // A non-blank surname must resolve to exactly one customer card by name, whatever the
          // activity. Zero or several matches both give the same "doesn't exist" code.
          IList<IIntCard> cards = GetCards(new CardType[] { CardType.Customer }, customerName, customerFirstName, "", null);
          if (cards.Count != 1)
          {
            e.Result.Code = ValidationCodes.ImportActivitySlipCustomerDoesntExistAddRec;
            return false;
          }
        }
      }
      else if (string.IsNullOrEmpty(customerFirstName) && (activity != null && (activity.Chargeable)))
      {
        // A blank surname on a chargeable activity always fails: with no first name it reports
        // blank mandatory, and with only a first name it reports invalid customer. On a
        // non-chargeable or unknown activity, a blank surname passes.
        e.Result.Code = ValidationCodes.ImportActivitySlipCustomerBlankMandatory;
        return false;
      }
      else
      {
        //First Name or Surname cannot be empty. If activity is billable.
        if (activity != null && (activity.Chargeable))
          {
            e.Result.Code = ValidationCodes.ImportActivitySlipInvalidCustomer;
            return false;
          }
      }
      return true;
    }


    private bool ValidationActivitySlipActivityId(ref string value, ImportRuleArgs e)
    {
      //not blank
      if (!string.IsNullOrEmpty(value))
      {
        // Checks run in order: blank, then length over 30, then existence in the company file. The
        // first failure sets the code.
        if(value.Length > 30)
        {
          e.Result.Code = ValidationCodes.ImportActivityExceedMaximumLength;
          return false;
        }
        // The single lookup result is wrapped in a list, so a null entry at index 0 means no
        // activity has that identifier.
        IList<IActivity> activity = new List<IActivity>();
        activity.Add(CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(value));
        //exist
        if (activity[0] == null)
        {
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidActivityId;
          return false;
        }
      }
      else
      {
        e.Result.Code = ValidationCodes.ImportActivityBlankId;
        return false;
      }
      return true;
    }

    private bool ValidationActivitySlipNotes(ref string value, ImportRuleArgs e)
    {
      if (!string.IsNullOrEmpty(value))
      {
        // A note over 255 characters is cut to its first 255 through ref and warned. For example,
        // a 300-character note is imported as 255 characters.
        if (value.Length > 255)
        {
          string strNote = value.Substring(0, 255);
          value = strNote;
          e.Result.Code = ValidationCodes.ImportActivitySlipNotesExceedLength;
          return false;
        }
      }
      return true;
    }

    private bool ValidationActivitySlipUnits(ref string value, ImportRuleArgs e)
    {
      // Blank units default to "0.00". A non-numeric value sets result, leaving numericValue at 0.
      // There is no lower bound, so negative units pass.
      decimal numericValue = 0;
      bool result = false;
      if (!string.IsNullOrEmpty(value))
      {
        if (isDecimal(value))
        {
          numericValue = decimal.Parse(value);
        }
        else
        {
          result = true;
        }

        // The upper limit comes from the rule's "Max" parameter, defaulting to 999999999.99. For
        // example, "1000000000" exceeds it and is reset to "0.00" with an error, and so is "abc".
        double max = e.Rule.Parameters.GetFirstValueByName("Max", 999999999.99);
        if (result || numericValue > (decimal)max)
        {
          value = "0.00";
          e.Result.Code = ValidationCodes.ImportActivitySlipUnitInvalid;
          return false;
        }

      }
      else
      {
        value = "0.00";
      }
      return true;
    }

    private bool ValidationActivitySlipAdjustmentUnits(ref string value, ImportRuleArgs e)
    {
      // The activity decides the check. For a chargeable activity, a non-numeric value or one
      // above Max is reset to "0.00". For a non-chargeable one, a positive value is warned but
      // kept. For an unknown activity, any non-blank value passes unchanged.
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);

      decimal numericValue = 0;
      bool result = false;
      if (!string.IsNullOrEmpty(value))
      {
        if (isDecimal(value))
        {
          numericValue = decimal.Parse(value);
        }
        else
        {
          result = true;
        }
        double max = e.Rule.Parameters.GetFirstValueByName("Max", 999999999.99);
        if (activity != null)
        {
          if (activity.Chargeable == true)
          {
            if (result || numericValue > (decimal)max)
            {
              value = "0.00";
              e.Result.Code = ValidationCodes.ImportActivitySlipAdjustmentUnitInvalid;
              return false;
            }
          }
          else
          {
            // On a non-chargeable activity a non-numeric value leaves numericValue at 0, so it
            // passes here without being reset.
            if (numericValue > 0)
            {
              e.Result.Code = ValidationCodes.ImportActivitySlipAdjustmentUnitZero;
              return false;
            }
          }
        }
      }
      else
      {
        // Blank adjustment units default to "0.00" whatever the activity.
        value = "0.00";
      }
      return true;
    }

    private bool ValidationActivitySlipAlreadyBilledUnits(ref string value, ImportRuleArgs e)
    {
      // Same pattern as adjustment units, with already-billed codes: it is checked only against a
      // known activity, reset to "0.00" when invalid on a chargeable one, and warned but kept when
      // positive on a non-chargeable one.
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);
      decimal numericValue = 0;
      bool result = false;
      if (!string.IsNullOrEmpty(value))
      {
        if (isDecimal(value))
        {
          numericValue = decimal.Parse(value);
        }
        else
        {
          result = true;
        }
        double max = e.Rule.Parameters.GetFirstValueByName("Max", 999999999.99);
        if (activity != null)
        {
          if (activity.Chargeable == true)
          {
            if (result || numericValue > (decimal)max)
            {
              value = "0.00";
              e.Result.Code = ValidationCodes.ImportActivitySlipAlreadyBilledUnitInvalid;
              return false;
            }
          }
          else
          {
            if (numericValue > 0)
            {
              e.Result.Code = ValidationCodes.ImportActivitySlipAlreadyBilledUnitZero;
              return false;
            }
          }
        }
      }
      else
      {
        value = "0.00";
      }
      return true;
    }


    private bool ValidationActivitySlipRate(ref string value, ImportRuleArgs e)
    {
      // The rate is checked only when the activity exists. An unknown activity leaves any rate,
      // blank or not, unchanged and valid.
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);
      decimal numericValue = 0; 
      bool result = false;

      if (activity != null)
      {
        if (!string.IsNullOrEmpty(value))
        {
          if (isDecimal(value))
          {
            numericValue = decimal.Parse(value);
          }
          else
          {
            result = true;
          }
          // The default ceiling for a rate, 10000000000000.0, is far higher than the 999999999.99
          // used for units and dollar amounts.
          double max = e.Rule.Parameters.GetFirstValueByName("Max", 10000000000000.0);
          if (activity.Chargeable == true)
          {
            // On a chargeable activity a rate must be numeric, zero or more, and at most Max;
            // otherwise it is reset to "0.00". For example, "-5" is rejected here, although
            // negative units pass their own rule.
            if ((numericValue < 0) || result || numericValue > (decimal)max)
            {
              value = "0.00";
              e.Result.Code = ValidationCodes.ImportActivitySlipInvalidRate;
              return false;
            }
          }
          else
          {
            // On a non-chargeable activity a positive rate is warned but kept.
            if (numericValue > 0)
            {
              e.Result.Code = ValidationCodes.ImportActivitySlipNonChangeableAct;
              return false;
            }
          }
        }
        else
        {
          // A blank rate is an issue only on a chargeable activity. It is not defaulted here.
          if (activity.Chargeable == true)
          {
            e.Result.Code = ValidationCodes.ImportActivitySlipBlankOrInvalidRate;
            return false;
          }
        }
      }
      return true;
    }

    private bool ValidationActivitySlipAdjustmentDollars(ref string value, ImportRuleArgs e)
    {
      // Same pattern as adjustment units, with adjustment-dollar codes. Blank defaults to "0.00",
      // and the Max default is 999999999.99.
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);
      decimal numericValue = 0;
      bool result = false;
      if (!string.IsNullOrEmpty(value))
      {
        if (isDecimal(value))
        {
          numericValue = decimal.Parse(value);
        }
        else
        {
          result = true;
        }
        double max = e.Rule.Parameters.GetFirstValueByName("Max", 999999999.99);
        if (activity != null)
        {
          if (activity.Chargeable == true)
          {
            if (result || numericValue > (decimal)max)
            {
              value = "0.00";
              e.Result.Code = ValidationCodes.ImportActivitySlipAdjustmentDollarsInvalid;
              return false;
            }
          }
          else
          {
            if (numericValue > 0)
            {
              e.Result.Code = ValidationCodes.ImportActivitySlipAdjustmentDollarsZero;
              return false;
            }
          }
        }
      }
      else
      {
        value = "0.00";
      }
      return true;
    }


    private bool ValidationActivitySlipAlreadyBilledDollars(ref string value, ImportRuleArgs e)
    {
      // Same pattern as adjustment units, with already-billed-dollar codes. Blank defaults to
      // "0.00".
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);
      decimal numericValue = 0;
      bool result = false;
      if (!string.IsNullOrEmpty(value))
      {
        if (isDecimal(value))
        {
          numericValue = decimal.Parse(value);
        }
        else
        {
          result = true;
        }
        double max = e.Rule.Parameters.GetFirstValueByName("Max", 999999999.99);
        if (activity != null)
        {
          if (activity.Chargeable == true)
          {
            if (result || numericValue > (decimal)max)
            {
              value = "0.00";
              e.Result.Code = ValidationCodes.ImportActivitySlipAlreadyBilledDollarsInvalid;
              return false;
            }
          }
          else
          {
            if (numericValue > 0)
            {
              e.Result.Code = ValidationCodes.ImportActivitySlipAlreadyBilledDollarsZero;
              return false;
            }
          }
        }
      }
      else
      {
        value = "0.00";
      }
      return true;
    }


    private bool ValidationActivitySlipStartTime(ref string value, ImportRuleArgs e)
    {
      // The stop time is read so a start time on a chargeable activity can be rejected when its
      // pair is missing. Nothing is checked when the activity is unknown or the start time is
      // blank.
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      string strStopTime = GetRecordValue(PROPERTY_STOPTIME, e.RecordIndex, "");

      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);

      if (activity != null && !string.IsNullOrEmpty(value))
      {
        Match match = null;

        // Length picks the format. A value longer than 8 characters must match the 12-hour pattern
        // with an AM or PM suffix, otherwise the 24-hour pattern is used. Either pattern can be
        // overridden by rule parameters. For example, "9:30:00 AM" (10 chars) uses the 12-hour
        // pattern and matches, "13:45:00" (8 chars) uses the 24-hour pattern and matches, and
        // "9:30:00" (7 chars) fails the 24-hour pattern because the hour needs two digits.
        if (value.Length > 8)
        {
          match = Regex.Match(value, e.Rule.Parameters.GetFirstValueByName("Pattern12HourFormat", "^(([0]?[0-9])|([1][0-2])):(([0-5][0-9])|([1-9])):([0-5][0-9]) [AP][M]$"));
        }
        else     
        {
          match = Regex.Match(value, e.Rule.Parameters.GetFirstValueByName("Pattern24HourFormat", "^(20|21|22|23|[01]\\d):[0-5]\\d:[0-5]\\d$"));
        }

        // On a chargeable activity a start time that does not match, or that matches but has no
        // stop time, is cleared with the same invalid code. On a non-chargeable activity, any
        // start time is cleared with its own code, whether or not it matches.
        if (!match.Success && activity.Chargeable)
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidStartTime;
          return false;
        }
        else if (match.Success && activity.Chargeable && string.IsNullOrEmpty(strStopTime))
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidStartTime;
          return false;
        }
        else if (!activity.Chargeable)
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipStartTimeOnNonChgbleAct;
          return false;
        }
      }
      return true;
    }


    private bool ValidationActivitySlipStopTime(ref string value, ImportRuleArgs e)
    {
      // Mirrors the start-time rule. Here the start time is the paired value that must be present
      // when the activity is chargeable.
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      string strStartTime = GetRecordValue(PROPERTY_STARTTIME, e.RecordIndex, "");
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);

      if (activity != null && !string.IsNullOrEmpty(value))
      {
        Match match = null;

        // Uses the same length split as the start time: over 8 characters uses the 12-hour
        // pattern, otherwise the 24-hour pattern.
        if (value.Length > 8)
        {
          match = Regex.Match(value, e.Rule.Parameters.GetFirstValueByName("Pattern12HourFormat", "^(([0]?[0-9])|([1][0-2])):(([0-5][0-9])|([1-9])):([0-5][0-9]) [AP][M]$"));
        }
        else
        {
          match = Regex.Match(value, e.Rule.Parameters.GetFirstValueByName("Pattern24HourFormat", "^(20|21|22|23|[01]\\d):[0-5]\\d:[0-5]\\d$"));
        }

       
        // The order of the branches matters. The final branch is reached only for non-chargeable
        // activities, so any non-blank stop time on them is cleared.
        if (!match.Success && activity.Chargeable)
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidStopTime;
          return false;
        }
        else if (match.Success && activity.Chargeable && string.IsNullOrEmpty(strStartTime))
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidStopTime;
          return false;
        }
        else if (!activity.Chargeable)
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipStopTimeOnNonChgbleAct;
          return false;
        }
      }
      return true;
    }


    private bool ValidationActivitySlipJob(ref string value, ImportRuleArgs e)
    {
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");

      // The job rule depends on both the job lookup and whether the slip's activity is chargeable.
      var jobService = CompanyFile.Application.CreateService<IJobService>(CompanyFile);
      IActivity activity = CompanyFile.Application.CreateService<IActivityService>(CompanyFile).GetActivityByIdentifier(strActivityId);

      if (!string.IsNullOrEmpty(value))
      {
        // A job identifier over 30 characters is cut to 30 through ref before lookup, with no
        // warning for the cut alone. The cut value stays even when the activity is unknown.
        if (value.Length > 30)
        {
          string str = value.Substring(0, 30);
          value = str;
        }
        //job must already exist in file.
        IJob job = jobService.GetJobByIdentifier(value);

       
        // On a chargeable activity the job must exist, and on a non-chargeable one it must not. A
        // rejected job is cleared. An identifier that matches no job passes on a non-chargeable
        // activity, and any job passes when the activity is unknown.
        if (activity != null)
        {
          if (activity.Chargeable == true)
          {
            if (job == null)
            {
              value = "";
              e.Result.Code = ValidationCodes.ImportActivitySlipInvalidJob;
              return false;
            }
          }
          else
          {
            if (job != null)
            {
              value = "";
              e.Result.Code = ValidationCodes.ImportActivitySlipJobNonBillabaleActi;
              return false;
            }
          }
      }
      }
      else if ((activity != null) && (activity.Chargeable == true) && CompanyPreferences.WarnTransactionNoJobAssigned)
      {
        // A blank job warns only for a chargeable activity, and only when the company preference
        // to warn about transactions with no job is on.
        e.Result.Code = ValidationCodes.ImportActivitySlipJobEmpty;
        return false;
      }
      return true;
    }

    private bool ValidationActivitySlipPayrollCategory(ref string value, ImportRuleArgs e)
    {
      // Reads employee names, activity and units from the same record. Units matter because a
      // payroll category needs a positive unit amount.
      string strEmployeeLastname = GetRecordValue(PROPERTY_NAME, e.RecordIndex, "");
      string strEmployeeFirstname = GetRecordValue(PROPERTY_NAME2, e.RecordIndex, "");
      string strActivityId = GetRecordValue(PROPERTY_ACTIVITY_ID, e.RecordIndex, "");
      string strUnits = GetRecordValue(PROPERTY_UNITS, e.RecordIndex, "");

      var activityService = CompanyFile.Application.CreateService<IActivityService>(CompanyFile);
      var wagesPayrollCategoryService = CompanyFile.Application.CreateService<IWagesPayrollCategoryService>(CompanyFile);
      var employeePayrollDetailsService = CompanyFile.Application.CreateService<IEmployeePayrollDetailsService>(CompanyFile);

      var activity = activityService.GetActivityByIdentifier(strActivityId);
      var strPayCat = string.Empty;
      bool printTruncateMaxLimit = false;
      // Only employee cards matched by name are considered, with no card id or record id. A blank
      // surname therefore gives no candidates and the rule passes.
      IList<IIntCard> emp = GetCards(new CardType[] { CardType.Employee }, strEmployeeLastname, strEmployeeFirstname, "", null);
      // The category is checked only for a chargeable, hour-based activity whose employee resolves
      // to exactly one card. In every other case, including a blank value, the rule passes
      // untouched.
      if (activity != null && activity.Chargeable && activity.ActivityUnitType == ActivityUnit.Hours && emp.Count == 1 && !string.IsNullOrEmpty(value))
      {
        // A value over 31 characters is cut to its first 30 and flagged. The truncation warning is
        // raised only at the end, after every other check has passed.
        if (value.Length > 31)
        {
          string str = value.Substring(0, 30);
          value = str;
          printTruncateMaxLimit = true;
        }
        strPayCat = value;
        // The category is found by exact, case-sensitive Description equality, and the first match
        // wins. No match fails with invalid payroll category.
        IWagesPayrollCategory wagesPayCat = wagesPayrollCategoryService.GetAllItems().FirstOrDefault(x => x.Description == strPayCat);
        bool blnIsCategoryFound = false;
        if (wagesPayCat != null)
        {
          // Scans the employee's standard pay lines until one carries the category's id. Each line
          // type keeps the id in its own property, so the exact runtime type picks which property
          // is compared. Lines of any type not listed are skipped.
          IEnumerable<IEmployeePayrollDetailsLineBase> tempEmployeeDetailsBaselist = ImportExportExtensions.GetAUEmployeePayrollDetails(emp.SingleOrDefault(), CompanyFile).StandardPay;
          foreach (IEmployeePayrollDetailsLineBase item in tempEmployeeDetailsBaselist)
          {
            if (item.GetType() == typeof(EmployeePayrollDetailsLine))
            {
              if (((IEmployeePayrollDetailsLine)item).SalaryWagesPayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }
            else if (item.GetType() == typeof(EmployeePayrollDetailsHourlyWagesLine))
            {
              if (((IEmployeePayrollDetailsHourlyWagesLine)item).HourlyWagesPayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }
            else if (item.GetType() == typeof(EmployeePayrollDetailsTaxLine))
            {
              if (((IEmployeePayrollDetailsTaxLine)item).TaxPayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }
            else if (item.GetType() == typeof(EmployeePayrollDetailsSuperannuationExpenseLine))
            {
              if (((IEmployeePayrollDetailsSuperannuationExpenseLine)item).SuperannuationExpensePayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }
            else if (item.GetType() == typeof(EmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine))
            {
              if (((IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine)item).SuperannuationDeductionBeforeTaxPayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }
            else if (item.GetType() == typeof(EmployeePayrollDetailsEntitlementLine))
            {
              if (((IEmployeePayrollDetailsEntitlementLine)item).EntitlementPayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }
            else if (item.GetType() == typeof(EmployeePayrollDetailsDeductionLine))
            {
              if (((IEmployeePayrollDetailsDeductionLine)item).DeductionPayrollCategoryId != wagesPayCat.Id)
              {
                continue;
              }
              blnIsCategoryFound = true;
              break;
            }

          }
          // A category found on the employee must also be an hourly wage category. A category
          // missing from the employee's standard pay fails with its own code. Both failures clear
          // the value.
          if (blnIsCategoryFound)
          {
            if (wagesPayCat != null)
            {
              if (wagesPayCat.WageType != WagePayrollCategoryType.Hourly)
              {
                value = "";
                e.Result.Code = ValidationCodes.ImportActivitySlipDontMatchSlryOrWages;
                return false;
              }
            }
          }
          else
          {
            value = "";
            e.Result.Code = ValidationCodes.ImportActivitySlipInvalidPayrollCatInEMPLYE;
            return false;
          }

          // Even a valid hourly category fails when timesheets are off, or when they are set to
          // populate on pay run.
          if (!CompanyPreferences.UseTimesheets) // timesheet features can be turned off as well.
          {
            value = "";
            e.Result.Code = ValidationCodes.ImportActivitySlipPayrlCatWithTimesheetOff;
            return false;
          }

          if (CompanyPreferences.UseTimesheetsAction == PreferencesUseTimesheetsAction.PopulateOnPayrun)
          {
            value = "";
            e.Result.Code = ValidationCodes.ImportActivitySlipCantUsePayrllCatWithPopulatePayrollAct;
            return false;
          }

          // Units that do not convert become 0. For example, units of "0", "-2" or blank all fail
          // here, because 0 compared with the units is not below them.
          decimal numericUnitValue = ImportExportExtensions.ToDecimal(strUnits, 0M);

          decimal num2 = 0;
          if ((string.IsNullOrEmpty(strUnits) || (num2.CompareTo(numericUnitValue) >= 0)) && (wagesPayCat != null))
          {
            value = "";
            e.Result.Code = ValidationCodes.ImportActivitySlipPayCatWithZeroOrEmptyUnitAmount;
            return false;
          }
          // The value has already been cut to 30 characters. This warning is returned only when
          // all other checks passed.
          if (printTruncateMaxLimit)
          {
            e.Result.Code = ValidationCodes.ImportActivitySlipPayrllCodeLenExceedLimit;
            return false;
          }
        }
        else
        {
          value = "";
          e.Result.Code = ValidationCodes.ImportActivitySlipInvalidPayrollCategory;
          return false;
        }
      }
      return true;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Finds cards of the given types by narrowing step by step, and returns zero, one or several
    /// matches; callers treat a count of exactly one as success. A surname, when given, seeds the
    /// list by name. A record id and a card identifier then filter that list, or supply the card
    /// when the list is empty. For example, surname "Smith" matching two employees, plus a record
    /// id belonging to one of them, leaves a single card.
    /// </summary>
    private IList<IIntCard> GetCards(CardType[] cardTypes, string lastnameRaw, string firstnameRaw, string cardidRaw, int? recordidRaw)
    {
      List<IIntCard> cards = new List<IIntCard>();
      var cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);

      // The name lookup runs only when the surname is present, so a first name alone never
      // matches. When a surname finds nothing, the method returns at once, without trying the ids.
      if (!string.IsNullOrEmpty(lastnameRaw))
      {
        cards.AddRange(cardService.GetCardsByName(firstnameRaw, lastnameRaw).Where(c => cardTypes.Contains(c.Type)));

        if (cards.Count == 0)
        {
          //if the getcardsbyname doesn't return a result exit el evaluation.
          return cards;
        }
      }
      // A record id that finds no card, or a card of another type, ends the search with an empty
      // list, even when name candidates exist.
      if (recordidRaw != null) // Get by record id
      {
        //return list so that it can be collated into just returning one or zero results.
        var card = cardService.GetItemById((int)recordidRaw);

        if (card == null || !cardTypes.Contains(card.Type))
        {
          // no point going any further if the card is null.
          return new List<IIntCard>();
        }
        else
        {
          // With no name candidates, the card found by record id becomes the only candidate.
          // Otherwise the name candidates are filtered to that id, and an empty result ends the
          // search.
          if (cards.Count == 0)
          {
            //null card if false result
            cards.Add(card as IIntCard);
          }
          else
          {
            //it will have the record id so need to test the card based on that and the card type.
            cards.RemoveItems(c => c.Id != card.Id || !cardTypes.Contains(c.Type));

            if (cards.Count == 0)
            {
              //if the getcardsbyname doesn't return a result exit el evaluation.
              return cards;
            }
          }
        }
      }
      // The card identifier only acts when no earlier step produced candidates. Otherwise it
      // filters the existing candidates by identifier and type, then returns.
      if (!string.IsNullOrEmpty(cardidRaw)) // card identifier
      {
        if (cards.Count == 0)
        {
          // get employee using card id
          if (cardidRaw == "*None")
          {
            // For the "*None" identifier, all suppliers and employees are loaded and only those
            // whose identifier equals "*None" are kept.
            cards.AddRange(cardService.GetAllSuppliers().Cast<IIntCard>());
            cards.AddRange(cardService.GetAllEmployees().Cast<IIntCard>());
            cards.RemoveItems(x => x.Identifier != cardidRaw);
          }
          else
          {
            // Any other identifier is fetched directly. A missing card, or one of a type not
            // requested, gives an empty list.
            var card = cardService.GetCardByIdentifier(cardidRaw);
            if (card == null || !cardTypes.Contains(card.Type))
            {
              // no point going any further if the card is null.
              return new List<IIntCard>();
            }
            else
            {
              //null card if false result
              cards.Add(card as IIntCard);
            }
          }
        }
        else
        {
          // For example, two name matches sharing the surname, filtered by card identifier, keep
          // only the one whose identifier and type match.
          cards.RemoveItems(c => c.Identifier != cardidRaw || !cardTypes.Contains(c.Type));
          return cards;
        }
      }
    
      //Returns to the matching for success.
      return cards;
    }

    /// <summary>
    /// Tests the text with the current culture, the same culture decimal.Parse uses in the callers.
    /// Only a format failure marks it non-numeric: a number too large for decimal is reported as
    /// numeric here.
    /// </summary>
    private bool isDecimal(string strValue)
    {
      try
      {
        System.Convert.ToDecimal(strValue, System.Globalization.CultureInfo.CurrentCulture);
        return true;
      }
      catch (FormatException)
      {
        return false;
      }
      catch (OverflowException)
      {
        return true;
      }
    }

    #endregion
  }
}
