/*
 * Fills a timesheet entry from one imported row using column-to-property mappings. SetEntity
 * collects each mapped column as a raw string and then resolves those strings into ids: cards
 * through GetCards, the payroll category by description through the wages payroll category
 * service, and the job by identifier through the job service. An id is written only when a lookup
 * finds a match, and a card id only when exactly one card remains, so unmatched values leave the
 * entity's existing ids untouched. Notes and the start/stop description are always overwritten,
 * and hours are set only when the units text converts as a number.
 */
using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using System.Linq;
using System.Globalization;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class TimesheetFormatter : LineImportFormatter<ITimesheetEntry>
    {
        /// <summary>
        /// Company file used to create the card, job and payroll category services on each call.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        /// <summary>
        /// Mapping property names recognised by SetEntity; a mapping whose Property matches none of
        /// them is ignored.
        /// </summary>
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

        internal TimesheetFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(dataCache)
        {
            _companyFile = companyFile;
        }

        /// <summary>
        /// Only the first record of data is read, and each mapping's ColumnNumber indexes its
        /// Fields. When two mappings name the same property, the later value wins. The mode and
        /// companyFile arguments are not read; services come from the constructor's company file.
        /// </summary>
        public override ITimesheetEntry SetEntity(
            ITimesheetEntry entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode,
            ICompanyFile companyFile)
        {
            var jobService = _companyFile.Application.CreateService<IJobService>(_companyFile);
            var wagesPayrollCategoryService = _companyFile.Application.CreateService<IWagesPayrollCategoryService>(_companyFile);

            var record = data.FirstOrDefault();

            var employeeLastNameRaw = string.Empty;
            var employeeFirstNameRaw = string.Empty;
            var employeeCardIdRaw = string.Empty;
            var employeeRecordIdRaw = string.Empty;
            var customerCardIdRaw = string.Empty;
            var customerRecordIdRaw = string.Empty;
            var customerLastNameRaw = string.Empty;
            var customerFirstNameRaw = string.Empty;
            var jobRaw = string.Empty;
            var dateRaw = string.Empty;
            var noteRaw = string.Empty;
            var unitRaw = string.Empty;
            var strPayrollCategory = string.Empty;
            var startStopTime = string.Empty;

            foreach (var mapping in mappings)
            {
                var curValue = record.Fields[mapping.ColumnNumber];
                switch (mapping.Property)
                {
                    case PROPERTY_EMPLOYEE_NAME:
                        employeeLastNameRaw = curValue;
                        break;
                    case PROPERTY_EMPLOYEE_NAME2:
                        employeeFirstNameRaw = curValue;
                        break;
                    case PROPERTY_PAYROLL_CATEGORY:
                        strPayrollCategory = curValue;
                        break;
                    case PROPERTY_JOB:
                        jobRaw = curValue;
                        break;
                    case PROPERTY_CUSTOMER_NAME:
                        customerLastNameRaw = curValue;
                        break;
                    case PROPERTY_CUSTOMER_NAME2:
                        customerFirstNameRaw = curValue;
                        break;
                    case PROPERTY_NOTES:
                        noteRaw = curValue;
                        break;
                    case PROPERTY_DATE:
                        // Parsed here only as a test: text that DateTime.Parse rejects becomes
                        // empty, so the entity's date is left unchanged instead of the call
                        // failing.
                        try
                        {
                            DateTime.Parse(curValue);
                            dateRaw = curValue;
                        }
                        catch
                        {
                            dateRaw = "";
                        }
                        break;
                    case PROPERTY_UNITS:
                        unitRaw = curValue;
                        break;
                    case PROPERTY_EMPLOYEE_CARDID:
                        employeeCardIdRaw = curValue;
                        break;
                    case PROPERTY_EMPLOYEE_RECORDID:
                        employeeRecordIdRaw = curValue;
                        break;
                    case PROPERTY_STARTSTOPTIME:
                        startStopTime = curValue;
                        break;
                    case PROPERTY_CUSTOMER_CARDID:
                        customerCardIdRaw = curValue;
                        break;
                    case PROPERTY_CUSTOMER_RECORDID:
                        customerRecordIdRaw = curValue;
                        break;
                }
            }

            // Customer and employee are resolved by the same narrowing rules, each limited to its
            // own card type; zero or several matches set nothing.
            var customerCardList = GetCards(new[] { CardType.Customer }, customerLastNameRaw, customerFirstNameRaw, customerCardIdRaw, customerRecordIdRaw.ToInteger());
            if (customerCardList.Count == 1)
            {
                entity.CustomerId = customerCardList.SingleOrDefault().Id;
            }

            var employeeCardList = GetCards(new[] { CardType.Employee }, employeeLastNameRaw, employeeFirstNameRaw, employeeCardIdRaw, employeeRecordIdRaw.ToInteger());
            if (employeeCardList.Count == 1)
            {
                entity.EmployeeId = employeeCardList.SingleOrDefault().Id;
            }

            if (!string.IsNullOrEmpty(dateRaw))
            {
                // Parsed again with the same call that validated it above.
                entity.Date = DateTime.Parse(dateRaw);
            }

            if (!string.IsNullOrEmpty(strPayrollCategory))
            {
                // Exact, case-sensitive match on Description; the first match in GetAllItems order
                // is taken.
                var payrollCategoryMatch = wagesPayrollCategoryService.GetAllItems().FirstOrDefault(x => x.Description == strPayrollCategory);
                if (payrollCategoryMatch != null)
                {
                    entity.HourlyWagesPayrollCategoryId = payrollCategoryMatch.Id;
                }
            }
            if (!string.IsNullOrEmpty(jobRaw))
            {
                var job = jobService.GetJobByIdentifier(jobRaw);
                if (job != null)
                {
                    entity.JobId = job.Id;
                }
            }
            // Assigned unconditionally, so an unmapped column leaves these as empty strings.
            entity.Notes = noteRaw;
            entity.StartStopDescription = startStopTime;

            if (!string.IsNullOrEmpty(unitRaw) && isDecimal(unitRaw))
            {
                entity.Hours = Convert.ToDecimal(unitRaw);
            }
            return entity;
        }

        /// <summary>
        /// Narrows candidate cards by last name, then record id, then card identifier, applying
        /// only the criteria that are supplied. It returns an empty list as soon as a supplied
        /// criterion rules everything out. For example, if last name Smith matches employees 5 and
        /// 8 and record id 8 is also given, only card 8 is left. A first name is used only together
        /// with a last name.
        /// </summary>
        private IList<IIntCard> GetCards(CardType[] cardTypes, string lastnameRaw, string firstnameRaw, string cardidRaw, int? recordidRaw)
        {
            var list = new List<IIntCard>();
            var cardService = _companyFile.Application.CreateService<IIntCardService>(_companyFile);

            // An empty result for a supplied name ends the search, so later criteria can't add
            // cards back.
            if (!string.IsNullOrEmpty(lastnameRaw))
            {
                list.AddRange(cardService.GetCardsByName(firstnameRaw, lastnameRaw).Where(c => cardTypes.Contains(c.Type)));
                if (list.Count == 0)
                {
                    return list;
                }
            }

            // A record id that finds no card, or finds a card of another type, yields an empty
            // list even if names matched.
            if (recordidRaw != null)
            {
                var card = cardService.GetItemById(recordidRaw.Value);
                if (card == null || !cardTypes.Contains(card.Type))
                {
                    return new List<IIntCard>();
                }

                // The list is empty here only when no last name was given, so the id lookup
                // becomes the sole candidate; otherwise the name matches are cut down to that id.
                if (list.Count == 0)
                {
                    list.Add(card as IIntCard);
                }
                else
                {
                    list.RemoveItems(c => c.Id != card.Id || !cardTypes.Contains(c.Type));
                    if (list.Count == 0)
                    {
                        return list;
                    }
                }
            }

            if (!string.IsNullOrEmpty(cardidRaw))
            {
                // Empty here only when neither a last name nor a record id was given, because each
                // earlier step either filled the list or returned.
                if (list.Count == 0)
                {
                    // The literal "*None" is not looked up directly; every customer and employee
                    // is scanned instead, keeping cards of an allowed type whose Identifier equals
                    // it.
                    if (cardidRaw == "*None")
                    {
                        list.AddRange(cardService.GetAllCustomers().Cast<IIntCard>());
                        list.AddRange(cardService.GetAllEmployees().Cast<IIntCard>());
                        list.RemoveItems(c => c.Identifier != cardidRaw || !cardTypes.Contains(c.Type));
                    }
                    else
                    {
                        var card = cardService.GetCardByIdentifier(cardidRaw);
                        if (card == null || !cardTypes.Contains(card.Type))
                        {
                            return new List<IIntCard>();
                        }
                        list.Add(card as IIntCard);
                    }
                }
                else
                {
                    // With earlier candidates, the identifier only filters them.
                    list.RemoveItems(c => !(cardTypes.Contains(c.Type) && c.Identifier == cardidRaw));

                    return list;
                }
            }

            return list;
        }

        private bool isDecimal(string strValue)
        {
            try
            {
                Convert.ToDouble(strValue, CultureInfo.CurrentCulture);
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
    }
}
