using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof (ITimesheetImportService), productCode: ProductCode.CoreServices, complianceRegion: ComplianceRegion.Irrelevant)]
    public class TimesheetImportService : ImportService<ITimesheetEntry, ITimesheetEntryService>,
        ITimesheetImportService
    {
        private const string PROPERTY_EMPLOYEE_NAME = "LastName";
        private const string PROPERTY_EMPLOYEE_NAME2 = "FirstName";
        private const string PROPERTY_PAYROLL_CATEGORY = "PayrollCategory";
        private const string PROPERTY_JOB = "Job";
        private const string PROPERTY_CUSTOMER_NAME = "CustomerLastName";
        private const string PROPERTY_CUSTOMER_NAME2 = "CustomerFirstName";
        private const string PROPERTY_NOTES = "Notes";
        private const string PROPERTY_DATE = "Date";
        private const string PROPERTY_UNITS = "Units";
        private const string PROPERTY_EMPLOYEE_CARDID = "EmployeeCardId";
        private const string PROPERTY_EMPLOYEE_RECORDID = "EmployeeRecordId";
        private const string PROPERTY_STARTSTOPTIME = "StartStopTime";
        private const string PROPERTY_CUSTOMER_CARDID = "CustomerCardId";
        private const string PROPERTY_CUSTOMER_RECORDID = "CustomerRecordId";


        // Tracking properties for validation (prevents .Single() from crashing if companyfile can't be validated)
        private bool BEmployeeValidated;
        private bool BCustomerValidated;

        public TimesheetImportService(ICompanyFile cf) : base(cf)
        {
            AcceptableMode = DuplicateCheckMode.CardIdentifier;
            AcceptableIdentifyBy = IdentifyBy.CardId | IdentifyBy.RecordId | IdentifyBy.Name;
        }

        protected override IEntityFormatter<ITimesheetEntry> GetFormatter()
        {
            return new TimesheetFormatter(CompanyFile, Cache);
        }

        protected override ITimesheetEntry GetItem(ImportSettings settings)
        {
            return null;
        }

        protected override void OnAfterFetchRecord()
        {
            // this is to stop valid timesheet records from writing an invalid message just because
            // a previously-encountered timesheet record was invalid.
            BEmployeeValidated = false;
            BCustomerValidated = false;
            base.OnAfterFetchRecord();
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            return base.GetProperties().Where(x => x.Attribute.StartsWith(new[] { "Timesheet_" }));
        }

        /// <summary>
        /// Gets the collection of properties required to import the entity.
        /// </summary>
        /// <param name="identifyBy">Identify by NEW or REPLACE?</param>
        /// <returns></returns>
        protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
        {
            switch (identifyBy)
            {
                case IdentifyBy.CardId:
                    return (new[] { PROPERTY_EMPLOYEE_CARDID });

                case IdentifyBy.Name:
                    return (new[] { PROPERTY_EMPLOYEE_NAME });

                case IdentifyBy.RecordId:
                    return (new[] { PROPERTY_EMPLOYEE_RECORDID });

                default:
                    return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Addds import rules for all the fields
        /// </summary>
        protected override void AddImportRules()
        {
            ImportValidationManager.AddImportRule(ValidationTimesheetEmployeeDetails, Severity.StopImport, PROPERTY_EMPLOYEE_NAME);
            ImportValidationManager.AddImportRule(ValidationTimesheetEmployeeDetails, Severity.StopImport, PROPERTY_EMPLOYEE_NAME2);
            ImportValidationManager.AddImportRule(ValidationTimesheetEmployeeDetails, Severity.StopImport, PROPERTY_EMPLOYEE_CARDID);
            ImportValidationManager.AddImportRule(ValidationTimesheetEmployeeDetails, Severity.StopImport, PROPERTY_EMPLOYEE_RECORDID);

            ImportValidationManager.AddImportRule(ValidationTimesheetCustomer, Severity.SkipRecord, PROPERTY_CUSTOMER_NAME);
            ImportValidationManager.AddImportRule(ValidationTimesheetCustomer, Severity.SkipRecord, PROPERTY_CUSTOMER_NAME2);
            ImportValidationManager.AddImportRule(ValidationTimesheetCustomer, Severity.SkipRecord, PROPERTY_CUSTOMER_CARDID);
            ImportValidationManager.AddImportRule(ValidationTimesheetCustomer, Severity.SkipRecord, PROPERTY_CUSTOMER_RECORDID);
            ImportValidationManager.AddImportRule(ValidationTimesheetCustomer, Severity.SkipRecord, PROPERTY_CUSTOMER_NAME);

            ImportValidationManager.AddImportRule(ValidationTimesheetDate, Severity.StopImport, PROPERTY_DATE);
            ImportValidationManager.AddImportRule(ValidationTimesheetUnits, Severity.StopImport, PROPERTY_UNITS);
            ImportValidationManager.AddImportRule(ValidationTimesheetNotes, Severity.SkipRecord, PROPERTY_NOTES);
            ImportValidationManager.AddImportRule(ValidationTimesheetStartStopTime, Severity.SkipRecord, PROPERTY_STARTSTOPTIME);

            ImportValidationManager.AddImportRule(ValidationTimesheetJob, Severity.SkipRecord, PROPERTY_JOB);
            ImportValidationManager.AddImportRule(ValidationTimesheetPayrollCategory, Severity.StopImport, PROPERTY_PAYROLL_CATEGORY);
        }

        #region import rules

        /// <summary>
        /// Validates Customer exists in Company File.
        /// </summary>
        /// <param name="value">Array of raw data strings to validat</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>true if the field is correct. False if the field is invalid.</returns>
        private bool ValidationTimesheetCustomer(ref string value, ImportRuleArgs e)
        {
            var lastnameRaw = GetRecordValue(PROPERTY_CUSTOMER_NAME, e.RecordIndex, "");
            var firstnameRaw = GetRecordValue(PROPERTY_CUSTOMER_NAME2, e.RecordIndex, "");
            var cardidRaw = GetRecordValue(PROPERTY_CUSTOMER_CARDID, e.RecordIndex, "");
            var recordidRaw = GetRecordValue(PROPERTY_CUSTOMER_RECORDID, e.RecordIndex, "");

            if (!BCustomerValidated)
            {
                if (!string.IsNullOrEmpty(lastnameRaw))
                {
                    var cards = GetCards(new[] { CardType.Customer }, lastnameRaw, firstnameRaw, null, null);
                    if (cards.Count != 1)
                    {
                        BCustomerValidated = true;
                        e.Result.Code = ValidationCodes.CustomerCardInvalid;
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(cardidRaw))
                {
                    var cards = GetCards(new[] { CardType.Customer }, lastnameRaw, firstnameRaw, cardidRaw, null);
                    if (cards.Count != 1)
                    {
                        BCustomerValidated = true;
                        e.Result.Code = ValidationCodes.TimesheetCustomerCardNotFound;
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(recordidRaw))
                {
                    var cards = GetCards(new[] { CardType.Customer }, "", "", null, recordidRaw.ToInteger());
                    if (cards.Count != 1)
                    {
                        BCustomerValidated = true;
                        e.Result.Code = ValidationCodes.TimesheetCustomerRecordIdNotFound;
                        return false;
                    }
                }
                BCustomerValidated = true;
            }
            return true;
        }

        /// <summary>
        /// Validates Date in Import
        /// </summary>
        /// <param name="value">Value of field represented</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetDate(ref string value, ImportRuleArgs e)
        {
            if (string.IsNullOrEmpty(value))
            {
                e.Result.Code = ValidationCodes.TimesheetDateRequired;
                return false;
            }
            var dateTime = value.ToDateTime();
            if (dateTime == null)
            {
                e.Result.Code = ValidationCodes.TimesheetDateRequired;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates units for import
        /// </summary>
        /// <param name="value">Array of raw data strings to validate</param>
        ///<param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetUnits(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!CommonImportRules.IsDecimal(ref value, e))
                {
                    e.Result.Code = ValidationCodes.TimesheetUnitIncorrect;
                    return false;
                }

                if (value.Length > 14) // units has a maximum of 12 digits with 2 decimal places = 14 characters.
                {
                    e.Result.Code = ValidationCodes.TimesheetUnitIncorrect;
                    return false;
                }
            }
            else
            {
                e.Result.Code = ValidationCodes.TimesheetUnitIncorrect;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates Notes length in Import
        /// </summary>
        /// <param name="value">Array of raw data strings to validat</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetNotes(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 255)
                {
                    string _sub = string.Empty;
                    _sub = value.Substring(0, 255);
                    value = _sub;

                    e.Result.Code = ValidationCodes.TimesheetNotesTruncated;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates StartStopTime length in Import
        /// </summary>
        /// <param name="value">Array of raw data strings to validat</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetStartStopTime(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 255)
                {
                    string _sub = string.Empty;
                    _sub = value.Substring(0, 255);
                    value = _sub;
                    e.Result.Code = ValidationCodes.TimesheetStartStopTimeTruncated;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates if Job exists in Import
        /// </summary>
        /// <param name="value">Array of raw data strings to validat</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetJob(ref string value, ImportRuleArgs e)
        {
            var jobService = CompanyFile.Application.CreateService<IJobService>(CompanyFile);
            if (!string.IsNullOrEmpty(value))
            {
                var job = jobService.GetJobByIdentifier(value);

                //check length of identifier
                if (value.Length > 30)
                {
                    e.Result.Code = ValidationCodes.TimesheetJobGreaterThanMaximum;
                    return false;
                }

                if (job == null)  // job == null if job not found in check works by pure jobId OR Code
                {
                    value = "";
                    e.Result.Code = ValidationCodes.TimesheetJobNotFound;
                    return false;
                }

                if (job.IsHeader)  // don't allow "Header" Jobs to be assigned on Import
                {
                    value = "";
                    e.Result.Code = ValidationCodes.TimesheetJobHeaderSelected;
                    return false;
                }
            }
            else
            {
                if (CompanyPreferences.WarnTransactionNoJobAssigned)
                {
                    e.Result.Code = ValidationCodes.TimesheetJobNoJobAssigned;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates if Payroll Category exists in Import and the structure of the employee record contains that payroll category.
        /// </summary>
        /// <param name="value">Array of raw data strings to validat</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetPayrollCategory(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > 31)
                {
                    e.Result.Code = ValidationCodes.TimesheetPayrollCategoryMaximum;
                    return false;
                }

                var lastnameRaw = GetRecordValue(PROPERTY_EMPLOYEE_NAME, e.RecordIndex, "");
                var firstnameRaw = GetRecordValue(PROPERTY_EMPLOYEE_NAME2, e.RecordIndex, "");
                var cardidRaw = GetRecordValue(PROPERTY_EMPLOYEE_CARDID, e.RecordIndex, ""); ;
                var recordidRaw = GetRecordValue(PROPERTY_EMPLOYEE_RECORDID, e.RecordIndex, "");
                var cards = GetCards(new[] { CardType.Employee }, lastnameRaw, firstnameRaw, cardidRaw, recordidRaw.ToInteger());
                if (cards.Count != 1)
                {
                    return true; // In this case, employee card validator will kick in when card is selected
                }
                else
                {
                    var payrollCat = value;
                    var payrollCatService = CompanyFile.Application.CreateService<IWagesPayrollCategoryService>(CompanyFile);
                    var payrollCategory = payrollCatService.GetAllItems().FirstOrDefault(x => x.Description == payrollCat);

                    var found = false;
                    if (payrollCategory != null)
                    {
                        var employeePayRollDetails = cards.SingleOrDefault().GetAUEmployeePayrollDetails(CompanyFile);
                        foreach (var payrollLine in employeePayRollDetails.StandardPay)
                        {
                            if (payrollLine.GetType() == typeof(EmployeePayrollDetailsLine)) // base employee line - Standard pay
                            {
                                var baseEmpLine = (IEmployeePayrollDetailsLine)payrollLine;
                                if (baseEmpLine.SalaryWagesPayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                            else if (payrollLine.GetType() == typeof(EmployeePayrollDetailsHourlyWagesLine))
                            {
                                var hourlyWagesEmpLine = (IEmployeePayrollDetailsHourlyWagesLine)payrollLine;
                                if (hourlyWagesEmpLine.HourlyWagesPayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                            else if (payrollLine.GetType() == typeof(EmployeePayrollDetailsTaxLine))
                            {
                                var taxEmpLine = (IEmployeePayrollDetailsTaxLine)payrollLine;
                                if (taxEmpLine.TaxPayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                            else if (payrollLine.GetType() == typeof(EmployeePayrollDetailsSuperannuationExpenseLine))
                            {
                                var superExpEmpLine = (IEmployeePayrollDetailsSuperannuationExpenseLine)payrollLine;
                                if (superExpEmpLine.SuperannuationExpensePayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                            else if (payrollLine.GetType() == typeof(EmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine))
                            {
                                var superDedLine = (IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine)payrollLine;
                                if (superDedLine.SuperannuationDeductionBeforeTaxPayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                            else if (payrollLine.GetType() == typeof(EmployeePayrollDetailsEntitlementLine))
                            {
                                var entEmpLine = (IEmployeePayrollDetailsEntitlementLine)payrollLine;
                                if (entEmpLine.EntitlementPayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                            else if (payrollLine.GetType() ==
                                     typeof(EmployeePayrollDetailsDeductionLine))
                            {
                                var dedEmpLine = (IEmployeePayrollDetailsDeductionLine)payrollLine;
                                if (dedEmpLine.DeductionPayrollCategoryId != payrollCategory.Id)
                                {
                                    continue;
                                }
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            e.Result.Code = ValidationCodes.TimesheetPayrollCategoryNotFoundForEmployee;
                            return false;
                        }
                    }
                    else
                    {
                        e.Result.Code = ValidationCodes.TimesheetPayrollCategoryMaximum;
                        return false;
                    }
                }
            }
            else
            {
                e.Result.Code = ValidationCodes.TimesheetPayrollCategoryMaximum;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates if employee exists in Import
        /// </summary>
        /// <param name="value">Array of raw data strings to validat</param>
        /// <param name="e">Cancellable event (use it to stop the import process)</param>
        /// <returns>
        /// true if the field is correct. False if the field is invalid.
        /// </returns>
        private bool ValidationTimesheetEmployeeDetails(ref string value, ImportRuleArgs e)
        {
            // no need to validate if header field not in import or not being used to determine Employee
            switch (IdentifyBy)
            {
                case IdentifyBy.Name:
                    if (e.Rule.PropertyName != PROPERTY_EMPLOYEE_NAME)
                    {
                        return true;
                    }
                    break;

                case IdentifyBy.CardId:
                    if (e.Rule.PropertyName != PROPERTY_EMPLOYEE_CARDID)
                    {
                        return true;
                    }
                    break;

                case IdentifyBy.RecordId:
                    if (e.Rule.PropertyName != PROPERTY_EMPLOYEE_RECORDID)
                    {
                        return true;
                    }
                    break;
            }

            // this is to stop valid timesheet records from writing an invalid message just because
            // a previously-encountered timesheet record was invalid.
            if (!BEmployeeValidated)
            {
                var lastnameRaw = GetRecordValue(PROPERTY_EMPLOYEE_NAME, e.RecordIndex, "");
                var firstnameRaw = GetRecordValue(PROPERTY_EMPLOYEE_NAME2, e.RecordIndex, "");
                var cardidRaw = GetRecordValue(PROPERTY_EMPLOYEE_CARDID, e.RecordIndex, ""); ;
                var recordidRaw = GetRecordValue(PROPERTY_EMPLOYEE_RECORDID, e.RecordIndex, "");

                // duplicate check mode is name, required fields must be >= Surname or RecordId
                if (IdentifyBy == IdentifyBy.Name)
                {
                    if (!string.IsNullOrEmpty(lastnameRaw))
                    {
                        if (lastnameRaw.Length > 50)
                        {
                            e.Result.Code = ValidationCodes.TimesheetSurnameGreaterThanMax;
                            return false;
                        }
                    }
                    else if (string.IsNullOrEmpty(cardidRaw) && string.IsNullOrEmpty(recordidRaw) && string.IsNullOrEmpty(firstnameRaw))
                    {
                        e.Result.Code = ValidationCodes.TimesheetEmployeeCardNotFound;
                        return false;
                    }
                }
                // duplicate check mode is cardid, required fields must be >= CardID or RecordId
                if (IdentifyBy == IdentifyBy.CardId)
                {
                    if (!string.IsNullOrEmpty(cardidRaw))
                    {
                        if (cardidRaw.Length > 15)
                        {
                            e.Result.Code = ValidationCodes.TimesheetEmployeeCardIdGreaterThanMax;
                            return false;
                        }
                    }
                    else if (string.IsNullOrEmpty(recordidRaw) && string.IsNullOrEmpty(lastnameRaw) && string.IsNullOrEmpty(firstnameRaw))
                    {
                        e.Result.Code = ValidationCodes.TimesheetCustomerCardNotFound;
                        return false;
                    }
                }
                // duplicate check mode is recordid, required fields must = RecordId
                if (IdentifyBy == IdentifyBy.RecordId)
                {
                    if (!string.IsNullOrEmpty(recordidRaw))
                    {
                        if (recordidRaw.Length > 10)
                        {
                            e.Result.Code = ValidationCodes.TimesheetEmployeeCardIdGreaterThanMax;
                            return false;
                        }
                    }
                    else if (string.IsNullOrEmpty(cardidRaw) && string.IsNullOrEmpty(lastnameRaw) && string.IsNullOrEmpty(firstnameRaw))
                    {
                        e.Result.Code = ValidationCodes.TimesheetEmployeeRecordNotFound;
                        return false;
                    }
                }

                var cards = GetCards(new[] { CardType.Employee }, lastnameRaw, firstnameRaw, cardidRaw, recordidRaw.ToInteger());
                if (cards.Count > 1)
                {
                    e.Result.Code = ValidationCodes.TimesheetMultipleEmployeeCards;
                    return false;
                }
                if (cards.Count != 1)
                {
                    e.Result.Code = ValidationCodes.TimesheetEmployeeCardIdGreaterThanMax;
                    return false;
                }
                BEmployeeValidated = true;
            }
            return true;
        }

        /// <summary>
        /// Gets Card(s) from company file
        /// </summary>
        /// <param name="cardTypes">List of accepted card type</param>
        /// <param name="lastnameRaw">lastname</param>
        /// <param name="firstnameRaw">firstname</param>
        /// <param name="cardidRaw">cardid</param>
        /// <param name="recordidRaw">recordid</param>
        /// <returns>Matching cards from company file, empty if none found</returns>
        private IList<IIntCard> GetCards(CardType[] cardTypes, string lastnameRaw, string firstnameRaw, string cardidRaw, int? recordidRaw)
        {
            var cardIDS = new List<IIntCard>();
            var cardService = CompanyFile.Application.CreateService<IIntCardService>(CompanyFile);

            if (!string.IsNullOrEmpty(lastnameRaw))
            {
                cardIDS.AddRange(cardService.GetCardsByName(firstnameRaw, lastnameRaw).Where(c => cardTypes.Contains(c.Type)));

                if (cardIDS.Count == 0)
                {
                    return cardIDS;
                }
            }
            if (recordidRaw != null)
            {
                var cardByRecordId = cardService.GetItemById(recordidRaw.Value);
                if (cardByRecordId == null || !cardTypes.Contains(cardByRecordId.Type))
                {
                    return new List<IIntCard>();
                }
                if (cardIDS.Count == 0)
                {
                    cardIDS.Add(cardByRecordId as IIntCard);
                }
                else
                {
                    cardIDS.RemoveItems(c => c.Id != cardByRecordId.Id || !cardTypes.Contains(c.Type));
                    if (cardIDS.Count == 0)
                    {
                        return cardIDS;
                    }
                }
            }

            if (!string.IsNullOrEmpty(cardidRaw))
            {
                if (cardIDS.Count == 0)
                {
                    if (cardidRaw == "*None")
                    {
                        cardIDS.AddRange(cardService.GetAllCustomers().Cast<IIntCard>());
                        cardIDS.AddRange(cardService.GetAllEmployees().Cast<IIntCard>());
                        cardIDS.RemoveItems(c => c.Identifier != cardidRaw || !cardTypes.Contains(c.Type));
                    }
                    else
                    {
                        var cardById = cardService.GetCardByIdentifier(cardidRaw);
                        if (cardById == null || !cardTypes.Contains(cardById.Type))
                        {
                            return new List<IIntCard>();
                        }
                        cardIDS.Add(cardById as IIntCard);
                    }
                    
                }
                else
                {
                    cardIDS.RemoveItems(c => c.Identifier != cardidRaw || !cardTypes.Contains(c.Type));
                    return cardIDS;
                }
            }


            return cardIDS;
        }

        #endregion
    }
}
