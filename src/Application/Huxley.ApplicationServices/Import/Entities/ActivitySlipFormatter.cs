/*
 * Builds an activity slip entity from one imported text row. SetEntity copies each mapped column
 * into a local string keyed by property name. It then resolves the activity, customer, payroll
 * category, job and provider card through services created from the stored company file. Numbers
 * and times are converted only when they parse. GetCards narrows candidate cards by name, then
 * record id, then card id, and needs exactly one match to assign a card.
 * GetDefaultRateFromActivity supplies the rate when the rate column is blank, which is why the
 * activity, customer and employee are resolved before the rate step.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.AU;
using VALNEVIK.Huxley.API.Entities.NZ;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Domain;
using VALNEVIK.Huxley.Services.API.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Line-import formatter that fills an IActivitySlip from column mappings; card, activity, job
    /// and payroll lookups go through services built from the company file given at construction.
    /// </summary>
    class ActivitySlipFormatter : LineImportFormatter<IActivitySlip>
    {
        /// <summary>
        /// Property names compared with PropertyMapping.Property in SetEntity's switch; a mapping
        /// with any other property name is read but ignored.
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
        /// Company file used both to create the lookup services on each call and to read the
        /// compliance region for employee billing rates.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        internal ActivitySlipFormatter(ISAPICompanyFile companyFile, IDataCache dataCache) : base(dataCache)
        {
            _companyFile = companyFile;
        }

        public override IActivitySlip SetEntity(IActivitySlip entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile)
        {
            // Only the first record of the data is read; any further records are ignored.
            var item = data.FirstOrDefault();

            // Every field starts as an empty string, so an unmapped column is treated below
            // exactly like a blank cell.
            var name = string.Empty;
            var name2 = string.Empty;
            var cardId = string.Empty;
            var recordId = string.Empty;
            var slipId = string.Empty;
            var date = string.Empty;
            var custName = string.Empty;
            var custName2 = string.Empty;
            var activityId = string.Empty;
            var units = string.Empty;
            var notes = string.Empty;
            var adjustmentUnits = string.Empty;
            var alreadyBilledUnits = string.Empty;
            var rate = string.Empty;
            var adjustmentDollars = string.Empty;
            var alreadyBilledDollars = string.Empty;
            var startTime = string.Empty;
            var stopTime = string.Empty;
            var job = string.Empty;
            var strPayrollCategory = string.Empty;
            

            var activityService = _companyFile.Application.CreateService<IActivityService>(_companyFile);
            var cardService = _companyFile.Application.CreateService<ICardService>(_companyFile);
            var jobService = _companyFile.Application.CreateService<IJobService>(_companyFile);
            var wagesPayrollCategoryACService = _companyFile.Application.CreateService<IWagesPayrollCategoryService>(_companyFile);

            foreach (PropertyMapping mapping in mappings)
            {
                // ColumnNumber indexes the record's field array; if two mappings name the same
                // property, the later one overwrites the earlier value.
                string fieldValue = item.Fields[mapping.ColumnNumber];
                switch (mapping.Property)
                {
                    case PROPERTY_NAME: name = fieldValue; break;
                    case PROPERTY_NAME2: name2 = fieldValue; break;
                    case PROPERTY_CARD_ID: cardId = fieldValue; break;
                    case PROPERTY_RECORD_ID: recordId = fieldValue; break;
                    case PROPERTY_SLIP_ID: slipId = fieldValue; break;
                    // The date text is kept only if DateTime.Parse accepts it under the current
                    // culture; otherwise it is blanked so the later parse is skipped rather than
                    // throwing.
                    case PROPERTY_DATE:                        
                        try
                        {
                            var dateString = DateTime.Parse(fieldValue);
                            date = fieldValue;
                        }
                        catch
                        {
                            date = "";                            
                        }
                        break;
                    case PROPERTY_CUSTNAME: custName = fieldValue; break;
                    case PROPERTY_CUSTNAME2: custName2 = fieldValue; break;
                    case PROPERTY_ACTIVITY_ID: activityId = fieldValue; break;
                    case PROPERTY_UNITS: units = fieldValue; break;
                    case PROPERTY_NOTES: notes = fieldValue; break;
                    case PROPERTY_ADJUSTMENT_UNITS: adjustmentUnits = fieldValue; break;
                    case PROPERTY_ALREADYBILLED_UNITS: alreadyBilledUnits = fieldValue; break;
                    case PROPERTY_RATE: rate = fieldValue; break;
                    case PROPERTY_ADJUSTMENT_DOLLARS: adjustmentDollars = fieldValue; break;
                    case PROPERTY_ALREADYBILLED_DOLLARS: alreadyBilledDollars = fieldValue; break;
                    // Start and stop times follow the same rule as the date: unparseable text
                    // becomes "" and the matching entity property is left unchanged.
                    case PROPERTY_STARTTIME:
                        try
                        {
                            var startTimeString = DateTime.Parse(fieldValue);
                            startTime = fieldValue;
                        }
                        catch
                        {
                            startTime = "";
                        }
                        break;
                    case PROPERTY_STOPTIME:
                        try
                        {
                            var stopTimeString = DateTime.Parse(fieldValue);
                            stopTime = fieldValue;
                        }
                        catch
                        {
                            stopTime = "";
                        }
                        break;
                    case PROPERTY_JOB: job = fieldValue; break;
                    case PROPERTY_PAYROLL_CATEGORY: strPayrollCategory = fieldValue; break;
                }
            }

            // The lookup runs even when no activity id was mapped; a null result leaves ActivityId
            // as it was and later makes the default rate 0.
            IActivity objActivity = activityService.GetActivityByIdentifier(activityId);
            if (objActivity != null)
            {
                entity.ActivityId = objActivity.Id;
            }

            // Each adjustment and already-billed figure is assigned only when present and numeric;
            // otherwise the entity keeps its existing value.
            if (!string.IsNullOrEmpty(adjustmentDollars) && isDecimal(adjustmentDollars))
            {
                entity.AdjustmentAmount = Convert.ToDecimal(adjustmentDollars);
            }

            if (!string.IsNullOrEmpty(adjustmentUnits) && isDecimal(adjustmentUnits))
            {
                entity.AdjustmentCount = Convert.ToDecimal(adjustmentUnits);
            }

            if (!string.IsNullOrEmpty(alreadyBilledDollars) && isDecimal(alreadyBilledDollars))
            {
                entity.AlreadyBilledAmount = Convert.ToDecimal(alreadyBilledDollars);
            }

            if (!string.IsNullOrEmpty(alreadyBilledUnits) && isDecimal(alreadyBilledUnits))
            {
                entity.AlreadyBilledCount = Convert.ToDecimal(alreadyBilledUnits);
            }

            // Kept outside the block because the default-rate calculation needs the resolved
            // customer, or null when none matched.
            ICustomer objCustomer = null;
            if (!string.IsNullOrEmpty(custName))
            {
                // Customers are matched by name only, with custName as last name and custName2 as
                // first name; no card or record id narrows the search.
                var customers = GetCards(new[] { CardType.Customer }, custName, custName2,"",null);
                // Exactly one match is required; no match or several matches leave CustomerId
                // unchanged.
                if (customers.Count == 1)
                {
                    objCustomer = customers.SingleOrDefault() as ICustomer;
                    entity.CustomerId = objCustomer.Id;
                }
            }

            // The identifier is always overwritten, with an empty string when no slip id column is
            // mapped.
            entity.Identifier = slipId;

            if(!string.IsNullOrEmpty(date))
            {
                entity.Date = DateTime.Parse(date);             
            }
            
            if(!string.IsNullOrEmpty(startTime))
            {
                entity.StartTime = DateTime.Parse(startTime);
            }

            if (!string.IsNullOrEmpty(stopTime))
            {
                entity.EndTime = DateTime.Parse(stopTime);
            }

            // Elapsed time is the whole seconds between the two times, truncated; for example
            // 09:00 to 10:30 gives 5400, and a stop earlier than the start gives a negative count.
            if(!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(stopTime))
            {
                TimeSpan t = DateTime.Parse(stopTime) - DateTime.Parse(startTime);
                entity.ElapsedTime = (int)t.TotalSeconds;
            }

            if (!string.IsNullOrEmpty(strPayrollCategory))
            {
                // All wage categories are loaded and the first one whose Description equals the
                // text exactly is used; no match leaves the category id unchanged.
                IWagesPayrollCategory wagesCategory = wagesPayrollCategoryACService.GetAllItems().FirstOrDefault(x => x.Description == strPayrollCategory);
                if (wagesCategory != null)
                    entity.HourlySalaryPayrollCategoryId = wagesCategory.Id;
            }

            if (!string.IsNullOrEmpty(job))
            {
                IJob jobbyIdentifier= jobService.GetJobByIdentifier(job);
                if(jobbyIdentifier != null)
                {
                    entity.JobId = jobbyIdentifier.Id;
                }                
            }

            // Notes are always overwritten, so an unmapped notes column clears them.
            entity.Notes = notes;

            // The provider may be an employee or a supplier and is located by name, card id and
            // the record id passed through ToInteger.
            var provider = GetCards(new[] { CardType.Employee, CardType.Supplier }, name, name2, cardId, recordId.ToInteger());

            IEmployee objEmployee = null;
            // Only a unique provider sets ProviderCardId; objEmployee stays null for suppliers, so
            // the employee rate source then yields 0.
            if (provider.Count == 1)
            {
                IIntCard objProvider = provider.FirstOrDefault();
                entity.ProviderCardId = objProvider.Id;

                if (objProvider.Type == CardType.Employee)
                {
                    objEmployee = objProvider as IEmployee;
                }
            }

            // Non-blank numeric text sets the rate, non-blank non-numeric text leaves it
            // unchanged, and blank or whitespace falls back to the activity's default rate.
            if (!string.IsNullOrWhiteSpace(rate))
            {
                if (isDecimal(rate))
                {
                    entity.Rate = Convert.ToDecimal(rate);
                }                
            }
            else
            {
                entity.Rate = GetDefaultRateFromActivity(objActivity,objCustomer,objEmployee);
            }

            if (!string.IsNullOrEmpty(units) && isDecimal(units))
            {
                entity.UnitCount = Convert.ToDecimal(units);
            }

            return entity;
        }


        /// <summary>
        /// Chooses a billing rate from the activity's rate source. A non-chargeable or unresolved
        /// activity always gives 0, and any source that cannot supply a value also ends in 0.
        /// </summary>
        private decimal GetDefaultRateFromActivity(IActivity activity, ICustomer customer, IEmployee employee)
        {
            if (activity == null || !activity.Chargeable)
            {
                return 0m;
            }

            // Count-based activities use their own rate whatever rate source is configured.
            if (activity.ActivityUnitType == ActivityUnit.Count)
            {
                return activity.Rate ?? 0m;
            }

            switch (activity.ActivityRateType)
            {
                case ActivityRateSource.Employee:
                    // The employee billing rate is read only in the AU compliance region and only
                    // when payroll details exist; otherwise control breaks out and 0 is returned.
                    if (employee != null && _companyFile.ProductProfile.ComplianceRegion == API.Configuration.ComplianceRegion.AU)
                    {
                        IEmployeePayrollDetails employeePayrollDetails = employee.GetAUEmployeePayrollDetails(_companyFile);
                        if (employeePayrollDetails != null)
                            return employeePayrollDetails.BillingRate;
                    }
                    break;

                case ActivityRateSource.Customer:
                    // Customer-sourced rates need selling details on the customer; without them
                    // the result is 0.
                    if (customer != null && customer.SellingDetails != null)
                    {
                        return customer.SellingDetails.BillingRate.Value;
                    }
                    break;

                case ActivityRateSource.Activity:
                    return activity.Rate ?? 0m;
            }
            return 0m;
        }

        /// <summary>
        /// Narrows cards by each supplied criterion in turn: name, then record id, then card id. An
        /// empty list returned at any stage ends the search. Example: the name matches cards A and
        /// B and the record id is B's, giving [B]. A supplied card id must then equal B's
        /// identifier or the result is empty.
        /// </summary>
        private IList<IIntCard> GetCards(CardType[] cardTypes, string lastnameRaw, string firstnameRaw, string cardidRaw, int? recordidRaw)
        {
            var cards = new List<IIntCard>();

            var cardService = _companyFile.Application.CreateService<IIntCardService>(_companyFile);

            // Name search passes the first name before the last name; if a name is given but
            // nothing of the allowed types matches, the ids are not tried.
            if (!string.IsNullOrEmpty(lastnameRaw))
            {
                cards.AddRange(cardService.GetCardsByName(firstnameRaw, lastnameRaw).Where(c => cardTypes.Contains(c.Type)));
                if (cards.Count == 0)
                {
                    return cards;
                }
            }

            if (recordidRaw.HasValue)
            {
                var card = cardService.GetItemById(recordidRaw.Value);
                // A record id that finds no card, or a card of a disallowed type, empties the
                // result even when names had matched.
                if (card == null || !cardTypes.Contains(card.Type))
                {
                    return new List<IIntCard>();
                }
                else if (cards.Count == 0)
                {
                    cards.Add(card as IIntCard);
                }
                else
                {
                    // When names already matched, only the card with the record id's Id survives.
                    cards.RemoveItems(c => ((IEntity)c).Id != ((IEntity)card).Id || !cardTypes.Contains(c.Type));
                    if (cards.Count == 0)
                    {
                        return cards;
                    }
                }
            }

            if (!string.IsNullOrEmpty(cardidRaw))
            {
                if (cards.Count == 0)
                {
                    // With no earlier candidates and this literal card id, all suppliers and
                    // employees are loaded and those whose Identifier equals it are kept; this
                    // branch does not filter by cardTypes.
                    if (cardidRaw == "*None")
                    {
                        cards.AddRange(cardService.GetAllSuppliers().Cast<IIntCard>());
                        cards.AddRange(cardService.GetAllEmployees().Cast<IIntCard>());
                        cards.RemoveItems(c => c.Identifier != cardidRaw);
                    }
                    else
                    {
                        // Otherwise the card id is looked up directly and must be of an allowed
                        // type.
                        var card = cardService.GetCardByIdentifier(cardidRaw);
                        if (card == null || !cardTypes.Contains(card.Type))
                        {
                            return new List<IIntCard>();
                        }
                        cards.Add(card as IIntCard);
                    }
                }
                else
                {
                    // With earlier candidates, the card id only filters them further.
                    cards.RemoveItems(c => c.Identifier != cardidRaw || !cardTypes.Contains(c.Type));
                    return cards;
                }
            }
            return cards;
        }

        /// <summary>
        /// Tests whether text converts to a double under the current culture. Format errors give
        /// false, while values too large for a double still count as numeric. Any other exception
        /// propagates to the caller.
        /// </summary>
        private bool isDecimal(string strValue)
        {
            try
            {
                Convert.ToDouble(strValue, System.Globalization.CultureInfo.CurrentCulture);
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
