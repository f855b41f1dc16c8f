/*
 * Builds an employee card and, when supplied, its payroll details from one imported record, using
 * a list of column-to-property mappings. SetEntity first offers each mapped value to a
 * CardFormatterHelper that shares the same card and card service. Only values the helper declines
 * reach the switch here, which either writes payroll fields directly or holds values in locals and
 * three-slot arrays. After the loop the helper's values are committed and MtdInitCardInfo places
 * the card name. The held bank, pay basis and termination values are then applied once every
 * column has been read, so the result does not depend on column order.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.PayrollAU;
    using VALNEVIK.Huxley.BusinessLayer.Entities;
    using VALNEVIK.Huxley.BusinessLayer.Entities.PayrollAU;
    using VALNEVIK.Huxley.Services.API.Core;
    /// <summary>
    /// Formats ICard entities from imported lines. The company file passed in supplies every
    /// service created here and the compliance region that decides which account number field is
    /// filled.
    /// </summary>
    internal class CardEmployeeFormatter : LineImportFormatter<ICard>
    {
        /// <summary>
        /// Longest name kept for an individual card. Longer trimmed names are cut to their first 30
        /// characters in MtdInitCardInfo.
        /// </summary>
        private const int IndividualNameMaxLength = 30;

        /// <summary>
        /// Longest company name kept. For example, a trimmed 60-character name is stored as its
        /// first 50 characters.
        /// </summary>
        private const int CompanyNameMaxLength = 50;

        /// <summary>
        /// Company file from which services, the product profile and the compliance region are
        /// obtained. It is cast to ICompanyFile wherever those members are needed.
        /// </summary>
        private readonly ISAPICompanyFile _companyFile;

        /// <summary>
        /// The data cache goes only to the base formatter. The company file is kept for creating
        /// services during SetEntity.
        /// </summary>
        internal CardEmployeeFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(dataCache)
        {
            this._companyFile = companyFile;
        }

        /// <summary>
        /// Applies the mapped columns of the first record to the card and, when given, to
        /// payrollDetails, then returns the same card instance. Payroll-only columns are skipped
        /// when payrollDetails is null. Empty values mostly leave the existing property unchanged
        /// rather than clearing it.
        /// </summary>
        public ICard SetEntity(
            ICard entity,
            IEmployeePayrollDetails payrollDetails,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode,
            IdentifyBy identifyBy)
        {
            // Only the first record is read; any further records in data are not used by this
            // method.
            var record = data.FirstOrDefault();
            // One card service serves both the helper and the creation of new pay allocations
            // further down.
            var cardService = ((ICompanyFile)this._companyFile).Application.CreateService<IIntCardService>((ICompanyFile)this._companyFile);
            var cardFormatterHelper = new CardFormatterHelper(this._companyFile, entity, cardService);
            // Defaults to one allocation when no NumberOfBankAccounts column is mapped. A mapped
            // column replaces it with whatever ToInteger returns.
            int? numberAllocations = 1;
            // Parallel slots for each bank field. Index 0 is filled by the unsuffixed columns, and
            // indexes 1 and 2 by the columns ending in 2 and 3. Slot i later becomes pay
            // allocation key i + 1.
            string[] bankNumber = new string[3] { string.Empty, string.Empty, string.Empty };
            string[] accountNumber = new string[3] { string.Empty, string.Empty, string.Empty };
            string[] accountName = new string[3] { string.Empty, string.Empty, string.Empty };
            // Slots stay null when no type column is mapped, and a null type later leaves that
            // allocation's type and amount untouched.
            AllocationType?[] allocationTypes = new AllocationType?[3];
            decimal?[] allocations = new decimal?[3];
            // Pay basis, rate and termination values are held here rather than applied at once.
            // They are combined with hours, frequency and termination date, which may come from
            // later columns.
            var payBasis = string.Empty;
            var hourlyRate = 0.0m;
            var paymentMethod = string.Empty;
            var terminatedBy = string.Empty;
            var method = string.Empty;
            var reason = string.Empty;
            // Null when the card is not an employee. Payment method and pay allocations are read
            // and written through this reference.
            var employee = entity as IEmployee;
            foreach (var mapping in mappings)
            {
                // The mapping's column number indexes the record's fields directly, so the mapping
                // alone decides which column feeds which property.
                var value = record.Fields[mapping.ColumnNumber];
                // A true return means the helper consumed the value, so the switch is skipped for
                // this column.
                if (cardFormatterHelper.SetPropertyValue(mapping.Property, value))
                {
                    continue;
                }

                switch (mapping.Property)
                {
                    case "CostPerHour":
                        // Empty cells and missing payroll details leave the existing cost
                        // untouched. The same guard is repeated for most payroll columns below.
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.CostPerHour = value.ToDecimal(0);
                        break;
                    case "StatementText":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        value = value.ToUpper();
                        break;
                    case "BillingRate":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.BillingRate = value.ToDecimal(0);
                        break;
                    case "EmployeePaymentMethod":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        // The converted method later decides whether any bank allocations are
                        // written.
                        employee.PaymentMethod = ImportExportExtensions.ToPayMethod(value);
                        break;
                    case "NumberOfBankAccounts":
                        // This count sets how many allocation slots are written after the loop and
                        // which higher keys are removed.
                        numberAllocations = ImportExportExtensions.ToInteger(value);
                        break;
                    case "BankNumber":
                        bankNumber[0] = value;
                        break;
                    case "AccountNumber":
                        accountNumber[0] = value;
                        break;
                    case "AccountName":
                        // Account names are stored upper-cased, while bank and account numbers
                        // keep their original text.
                        accountName[0] = value.ToUpper();
                        break;
                    case "BankValue":
                        allocations[0] = ImportExportExtensions.ToDecimal(value);
                        break;
                    case "BankValueType":
                        allocationTypes[0] = ImportExportExtensions.ToAllocationType(value);
                        break;
                    case "BankNumber2":
                        bankNumber[1] = value;
                        break;
                    case "AccountNumber2":
                        accountNumber[1] = value;
                        break;
                    case "AccountName2":
                        accountName[1] = value.ToUpper();
                        break;
                    case "BankValue2":
                        allocations[1] = ImportExportExtensions.ToDecimal(value);
                        break;
                    case "BankValueType2":
                        allocationTypes[1] = ImportExportExtensions.ToAllocationType(value);
                        break;
                    case "BankNumber3":
                        bankNumber[2] = value;
                        break;
                    case "AccountNumber3":
                        accountNumber[2] = value;
                        break;
                    case "AccountName3":
                        accountName[2] = value.ToUpper();
                        break;
                    case "EmploymentBasis":
                        // Only the exact texts 0 to 3 change the basis. Any other value, including
                        // empty, leaves the basis as it was.
                        if (payrollDetails == null)
                        {
                            continue;
                        }

                        if (value == "0")
                        {
                            payrollDetails.EmploymentBasis = 0;
                        }
                        else if (value == "1")
                        {
                            payrollDetails.EmploymentBasis = (EmploymentType)1;
                        }
                        else if (value == "2")
                        {
                            payrollDetails.EmploymentBasis = (EmploymentType)2;
                        }
                        else if (value == "3")
                        {
                            payrollDetails.EmploymentBasis = (EmploymentType)3;
                        }

                        break;
                    case "EmploymentClassificationId":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.EmploymentClassificationId = ImportExportExtensions.ToInteger(value);
                        break;
                    case "DateOfBirth":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.DateOfBirth = value.ToDateTime();
                        break;
                    case "EmployeeGender":
                        // Unlike most payroll columns, an empty gender is not skipped. It reaches
                        // GetEmployeeGender and becomes the zero value.
                        if (payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.EmployeeGender = GetEmployeeGender(value);
                        break;
                    case "StartDate":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.StartDate = value.ToDateTime();
                        break;
                    case "TerminationDate":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.TerminationDate = value.ToDateTime();
                        break;
                    case "PayBasis":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        // Held until after the loop, where H selects the hourly calculation and S
                        // the salary one. Any other text changes nothing.
                        payBasis = value;
                        break;
                    case "HourlyRate":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        // For a salaried employee this same column carries the annual salary, as
                        // the S branch after the loop shows.
                        hourlyRate = value.ToDecimal(0);
                        break;
                    case "PayFrequency":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        // W, F, T, M and Q map to frequency values 0 to 4. An unknown letter keeps
                        // the current frequency.
                        if (value == "W")
                        {
                            payrollDetails.PayFrequency = 0;
                        }
                        else if (value == "F")
                        {
                            payrollDetails.PayFrequency = (FrequencyOfPay)1;
                        }
                        else if (value == "T")
                        {
                            payrollDetails.PayFrequency = (FrequencyOfPay)2;
                        }
                        else if (value == "M")
                        {
                            payrollDetails.PayFrequency = (FrequencyOfPay)3;
                        }
                        else if (value == "Q")
                        {
                            payrollDetails.PayFrequency = (FrequencyOfPay)4;
                        }

                        break;
                    case "WeeklyPayPeriodHours":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.WeeklyPayPeriodHours = value.ToDecimal(0);
                        break;
                    case "WagesExpenseAccountId":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.WagesExpenseAccountId = ImportExportExtensions.ToInteger(value, 0);
                        break;
                    case "SuperannuationFundId":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.SuperannuationFundId = ImportExportExtensions.ToInteger(value);
                        break;
                    case "SuperannuationFundMembershipNumber":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.SuperannuationFundMembershipNumber = value;
                        break;
                    case "TaxFileNumber":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.TaxFileNumber = value;
                        break;
                    case "TaxTableId":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.TaxTableId = ImportExportExtensions.ToInteger(value);
                        break;
                    case "WithholdingVariationRate":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.WithholdingVariationRate = value.ToDecimal(0);
                        break;
                    case "TotalRebates":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.TotalRebates = value.ToDecimal(0);
                        break;
                    case "ExtraTax":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.ExtraTax = value.ToDecimal(0);
                        break;
                    case "CategoryId":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.CategoryId = ImportExportExtensions.ToInteger(value);
                        break;
                    case "EmploymentCategory":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        // P maps to 0 and T to 1. Any other non-empty letter also falls back to 0,
                        // so an unrecognized category still overwrites the current one.
                        switch (value)
                        {
                            case "P":
                                payrollDetails.EmploymentCategory = (EmploymentCategory)0;
                                break;
                            case "T":
                                payrollDetails.EmploymentCategory = (EmploymentCategory)1;
                                break;
                            default:
                                payrollDetails.EmploymentCategory = 0;
                                break;
                        }

                        break;
                    case "Status":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        // Unlike EmploymentCategory, an unrecognized status letter leaves the
                        // current status unchanged.
                        switch (value)
                        {
                            case "F":
                                payrollDetails.Status = (EmploymentStatus)0;
                                break;
                            case "P":
                                payrollDetails.Status = (EmploymentStatus)1;
                                break;
                            case "O":
                                payrollDetails.Status = (EmploymentStatus)2;
                                break;
                            case "C":
                                payrollDetails.Status = (EmploymentStatus)3;
                                break;
                        }

                        break;
                    case "TerminatedBy":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        terminatedBy = value;
                        break;
                    // Both column names feed the same held value. The letter is decoded only when
                    // a termination date is present.
                    case "MethodOfTermination":
                    case "TerminationMethod":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        method = value;
                        break;
                    case "TerminationReason":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        reason = value;
                        break;
                    case "PayslipDelivery":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        // P, E, B and A map to delivery options 0 to 3. Other letters keep the
                        // current option.
                        switch (value)
                        {
                            case "P":
                                payrollDetails.PaySlipDelivery = (PaySlipDeliveryOptions)0;
                                break;
                            case "E":
                                payrollDetails.PaySlipDelivery = (PaySlipDeliveryOptions)1;
                                break;
                            case "B":
                                payrollDetails.PaySlipDelivery = (PaySlipDeliveryOptions)2;
                                break;
                            case "A":
                                payrollDetails.PaySlipDelivery = (PaySlipDeliveryOptions)3;
                                break;
                        }

                        break;
                    case "PaySlipEmail":
                        if (string.IsNullOrEmpty(value) || payrollDetails == null)
                        {
                            continue;
                        }

                        payrollDetails.PaySlipEmail = value;
                        break;
                    case "Memo":
                        if (payrollDetails == null)
                        {
                            continue;
                        }

                        // A mapped but empty memo is replaced by the default text rather than
                        // skipped.
                        payrollDetails.Memo = (string.IsNullOrEmpty(value) ? "Pay Employee" : value);
                        break;
                    case "Detail1":
                    case "Detail2":
                    case "Detail3":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        value = value.ToUpper();
                        break;
                    default:
                        // Properties not handled above and not claimed by the helper are set by
                        // name through SetProperty.
                        SetProperty(entity, mapping.Property, value);
                        break;
                }
            }

            // Commits the values the helper collected before the card name is derived from its
            // PropertyValueName.
            cardFormatterHelper.UpdateEntityValues();
            MtdInitCardInfo(entity, cardFormatterHelper.PropertyValueName);
            // Bank allocations are written only for payment method 2. For other methods the held
            // bank fields are discarded and existing allocations are kept.
            if (numberAllocations.HasValue && employee.PaymentMethod == (PayMethod)2)
            {
                for (var i = 0; i < numberAllocations; i++)
                {
                    IEmployeePayAllocation payAllocation;
                    // Existing allocations are updated in place, so their other settings survive.
                    // Missing keys get a new allocation from the card service.
                    if (employee.PayAllocations.ContainsKey(i + 1))
                    {
                        payAllocation = employee.PayAllocations[i + 1];
                    }
                    else
                    {
                        payAllocation = ((ICardService)cardService).GetNewEmployeePayAllocation();
                        employee.PayAllocations.Add(i + 1, payAllocation);
                    }

                    // NZ company files store the plain account number. Every other region stores
                    // it in the ABA account number field.
                    if (((ICompanyFile)this._companyFile).ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
                    {
                        payAllocation.BankingDetails.AccountNumber = accountNumber[i];
                    }
                    else
                    {
                        payAllocation.BankingDetails.ABAAccountNumber = accountNumber[i];
                    }

                    payAllocation.BankingDetails.AccountName = accountName[i];
                    payAllocation.BankingDetails.BankNumber = bankNumber[i];
                    // The amount is written only together with a parsed type. A type without an
                    // amount gives an amount of 0.
                    if (allocationTypes[i].HasValue)
                    {
                        payAllocation.AllocationType = allocationTypes[i].Value;
                        payAllocation.AllocationAmount = allocations[i].GetValueOrDefault();
                    }
                }

                // Keys are copied to a list first because the collection is modified inside the
                // loop. Example: with keys 1, 2 and 3 and a count of 2, key 3 is removed.
                foreach (var allocationKey in employee.PayAllocations.Keys.ToList())
                {
                    if (allocationKey > numberAllocations.Value)
                    {
                        employee.PayAllocations.Remove(allocationKey);
                    }
                }
            }

            if (payrollDetails != null)
            {
                // This service supplies the replacement hourly line and the termination details
                // object.
                var payrollDetailsService = ((ICompanyFile)this._companyFile).Application.CreateService<IEmployeePayrollDetailsService>((ICompanyFile)this._companyFile);
                if (payBasis == "H")
                {
                    payrollDetails.PayBasis = (EmployeePayBasis)1;
                    payrollDetails.HourlyRate = hourlyRate;
                    // Example: a rate of 30, 76 hours per pay and fortnightly pay (26 pays) gives
                    // 30 × 76 × 26 = 59,280.00. Frequencies not listed in NumberOfPaysPerYear
                    // count as 52 pays.
                    payrollDetails.AnnualSalary = Math.Round(hourlyRate * payrollDetails.WeeklyPayPeriodHours * (decimal)NumberOfPaysPerYear(payrollDetails.PayFrequency), 2, MidpointRounding.AwayFromZero);
                    // An existing hourly wages line is updated in place, with an amount of rate
                    // times hours; for example, 30 × 76 = 2,280.00.
                    if (payrollDetails.StandardPay.OfType<EmployeePayrollDetailsHourlyWagesLine>().Count() > 0)
                    {
                        var hourlyLine = payrollDetails.StandardPay.OfType<EmployeePayrollDetailsHourlyWagesLine>().First();
                        hourlyLine.Hours = payrollDetails.WeeklyPayPeriodHours;
                        ((EmployeePayrollDetailsLineBase)hourlyLine).Amount = Math.Round(payrollDetails.HourlyRate * payrollDetails.WeeklyPayPeriodHours, 2, MidpointRounding.AwayFromZero);
                    }
                    else if (payrollDetails.StandardPay.OfType<EmployeePayrollDetailsLine>().Count() > 0)
                    {
                        // Otherwise the first plain standard pay line is replaced by a new hourly
                        // line with the same hours-based amount.
                        var lineToRemove = payrollDetails.StandardPay.OfType<EmployeePayrollDetailsLine>().First();
                        var newLine = payrollDetailsService.GetNewHourlyLine();
                        newLine.Hours = payrollDetails.WeeklyPayPeriodHours;
                        ((IEmployeePayrollDetailsSettableFinancialLine)newLine).Amount = Math.Round(payrollDetails.HourlyRate * payrollDetails.WeeklyPayPeriodHours, 2, MidpointRounding.AwayFromZero);

                        // The system hourly wages category is looked up only when a replacement
                        // line has to be built.
                        var wagesPayrollCategoryService = ((ICompanyFile)this._companyFile).Application.CreateService<IWagesPayrollCategoryService>((ICompanyFile)this._companyFile);
                        ((IEmployeePayrollDetailsHourlyWagesLine)newLine).HourlyWagesPayrollCategoryId = ((IEntity)wagesPayrollCategoryService.GetSystemHourlyWages()).Id;

                        payrollDetails.StandardPay.Add((IEmployeePayrollDetailsLineBase)newLine);
                        payrollDetails.StandardPay.Remove((IEmployeePayrollDetailsLineBase)lineToRemove);
                    }
                }

                // Salary basis: the held rate is taken as the annual salary and the hourly rate is
                // derived from it. Example: 52,000 paid fortnightly over 76 hours gives 52,000 /
                // 26 / 76 = 26.3158 after rounding to four places.
                if (payBasis == "S")
                {
                    payrollDetails.PayBasis = 0;
                    payrollDetails.AnnualSalary = hourlyRate;
                    payrollDetails.HourlyRate = CalculateHourlyRateFromSalaryRate(hourlyRate, payrollDetails);
                    // The first plain standard pay line then gets rate times hours. Continuing the
                    // example, 26.3158 × 76 = 2,000.0008, stored as 2,000.00.
                    if (payrollDetails.StandardPay.OfType<EmployeePayrollDetailsLine>().Any())
                    {
                        ((IEmployeePayrollDetailsSettableFinancialLine)payrollDetails.StandardPay.OfType<EmployeePayrollDetailsLine>().First()).Amount = Math.Round(payrollDetails.HourlyRate * payrollDetails.WeeklyPayPeriodHours, 2, MidpointRounding.AwayFromZero);
                    }
                }

                // Termination details are built whenever a termination date is set, whether by an
                // imported column or already present on the details.
                if (payrollDetails.TerminationDate.HasValue)
                {
                    // The service builds the details object for that date. The held TerminatedBy,
                    // reason and method values are then copied onto it.
                    var empTerminationDetailsVO = payrollDetailsService.GetNewEmployeeTerminationDetailsVO(payrollDetails.TerminationDate.Value);
                    // If the service returns no details object, the held termination values are
                    // dropped.
                    if (empTerminationDetailsVO != null)
                    {
                        empTerminationDetailsVO.TerminatedBy = terminatedBy;
                        // Reasons longer than 255 characters are cut to their first 255.
                        empTerminationDetailsVO.TerminationReason = (reason.Length > 255) ? reason.Substring(0, 255) : reason;
                        // C, N, S and O map to methods 0 to 3. Any other text leaves whatever
                        // method the service supplied.
                        if (method == "C")
                        {
                            empTerminationDetailsVO.TerminationMethod = (EmployeeTerminationMethod)0;
                        }
                        else if (method == "N")
                        {
                            empTerminationDetailsVO.TerminationMethod = (EmployeeTerminationMethod)1;
                        }
                        else if (method == "S")
                        {
                            empTerminationDetailsVO.TerminationMethod = (EmployeeTerminationMethod)2;
                        }
                        else if (method == "O")
                        {
                            empTerminationDetailsVO.TerminationMethod = (EmployeeTerminationMethod)3;
                        }

                        payrollDetails.TerminationDetails = empTerminationDetailsVO;
                    }
                }
            }

            return entity;
        }

        public static Gender GetEmployeeGender(string gender)
        {
            switch (gender)
            {
                case "M":
                    return (Gender)1;
                case "F":
                    return (Gender)2;
                case "I":
                    return (Gender)3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Spreads an annual salary across the pays in a year and the hours in each pay. The result
        /// is rounded half away from zero to four decimal places.
        /// </summary>
        internal decimal CalculateHourlyRateFromSalaryRate(decimal salaryRate, IEmployeePayrollDetails employeePayrollDetails)
        {
            // Zero hours returns 0 instead of dividing by zero.
            if (employeePayrollDetails.WeeklyPayPeriodHours == 0.0m)
            {
                return 0.0m;
            }

            var num = NumberOfPaysPerYear(employeePayrollDetails.PayFrequency);
            return Math.Round(salaryRate / num / employeePayrollDetails.WeeklyPayPeriodHours, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Counts pays per year for a frequency: 26 for fortnightly, 24 for twice monthly, 12 for
        /// value 3, and 52 for every other value, including weekly.
        /// </summary>
        private static decimal NumberOfPaysPerYear(FrequencyOfPay newValue)
        {
            var result = 52m;
            switch (newValue)
            {
                case FrequencyOfPay.Fortnightly:
                    result = 26m;
                    break;
                case FrequencyOfPay.TwiceMonthly:
                    result = 24m;
                    break;
                case (FrequencyOfPay)3:
                    result = 12m;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Places the helper's entity name on the card. A non-blank Name2 marks the card as an
        /// individual and fills Name; otherwise the card becomes a company and CompanyName is
        /// filled. A null or empty name leaves the card unchanged.
        /// </summary>
        private static void MtdInitCardInfo(ICard entity, string entityName)
        {
            if (!string.IsNullOrEmpty(entityName))
            {
                if (entity.Name2.Trim().Length > 0)
                {
                    entity.IsIndividual = true;
                    // The name is trimmed before its length is checked. Example: a trimmed
                    // 35-character name keeps its first 30 characters, and Name2 itself is not
                    // changed here.
                    entity.Name = ((entityName.Trim().Length > IndividualNameMaxLength) ? entityName.Trim().Substring(0, IndividualNameMaxLength) : entityName.Trim());
                }
                else
                {
                    entity.IsIndividual = false;
                    entity.CompanyName = ((entityName.Trim().Length > CompanyNameMaxLength) ? entityName.Trim().Substring(0, CompanyNameMaxLength) : entityName.Trim());
                }
            }
        }
    }
}
