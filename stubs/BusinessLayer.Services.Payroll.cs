// Stand-in for the business layer's payroll services (VALNEVIK.Huxley.BusinessLayer.Services), where a payroll service's result reads their answer;
// their other members are the generic service's. The rules, in their plainest form, from the company file's store and the arguments:
// the employees of a pay frequency are those whose payroll details are paid at it (a group run takes any), and with the filters applied also
// those of the employment basis and status asked (each numbered one above the enum's member, 0: any), of the employment classifications and
// with one of the custom list values of each list asked (none asked: any; cards keep no identifiers here, so that filter finds every employee);
// an employee's timesheet summary lists the employee's timesheet entries and activity slips dated within the dates given (of the customer,
// where one is given), each with its hours and the hours paid (a slip records none), the previous one those of the week before the day given;
// the timesheets of a pay run are, for each employee listed, a row for each week (from the day weeks start on) in which the employee has
// entries or slips dated within the pay period, dated the week's first day and spanning the week; a payment summary session is the one of the payroll year and specification asked, or none,
// and it is a first run while no employee's payment summary is of it; the NZ employee payment events come back stored, each with the id it
// had in the add-on; the unsent pay events are the stored ones (sending them is the new stack's, which records nothing here); a company
// property the product knows (STPPhase2Setting) is the stored one of its name; there are payment events or pay history registers where any is
// stored; linking employees to a payroll category adds or removes the line of that category in their standard pay, which lists them; the
// employment classification, superannuation fund and superannuation category lists are the stored ones, and a pay run's employee payment
// templates are the stored templates of that pay run; the pay liabilities owing are the stored employee payments with a line of a deduction,
// expense, tax or superannuation category that no stored pay liability has paid under that category (a pay liability's line keeps the payments it was made
// for), and those of a pay liability the payments its lines paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>
    /// The employees of a pay frequency: those the generic service finds whose payroll details pay them at it (Group: any), with the filters
    /// applied also of the basis, status, classifications and custom list values asked; and the weeks of the employees' timesheets in a pay period;
    /// the lists of employment classifications, superannuation funds and superannuation categories (the stored ones), the employee payment templates of a pay run;
    /// the pay liabilities owing (the stored pays with a deduction, expense, tax or superannuation line not yet paid under its category) and the pays a pay liability paid.
    /// </summary>
    public class PresentationPayrollService : VALNEVIK.Huxley.Presentation.API.PresentationQueryService
    {
        public IEnumerable<IEmploymentClassificationSummary> GetEmploymentClassificationSummary()
        {
            return Rows<IEmploymentClassification, IEmploymentClassificationSummary>();
        }

        public IEnumerable<ISuperannuationFundSummary> GetSuperannuationFundSummary()
        {
            return Rows<ISuperannuationFund, ISuperannuationFundSummary>();
        }

        public IEnumerable<VALNEVIK.Huxley.API.Presentation.PresentationEntities.ISuperannuationPayrollCategorySummary> GetSuperannuationPayrollCategorySummary()
        {
            return Rows<ISuperannuationPayrollCategory, VALNEVIK.Huxley.API.Presentation.PresentationEntities.ISuperannuationPayrollCategorySummary>();
        }

        public IEnumerable<IEmployeePaymentTemplateSummary> GetEmployeePaymentTemplatesByPayRun(int payRunId)
        {
            return Stored<IEmployeePaymentTemplate>().Where(t => t.PayRunId == payRunId).Select(t =>
            {
                var row = Summary<IEmployeePaymentTemplateSummary>(t);
                row.EmployeePaymentTemplateId = t.Id;
                return row;
            }).ToList();
        }

        public IEnumerable<IPayLiabilitySummary> GetPayLiabilitySummary()
        {
            var paid = Stored<IPayLiabilityEvent>().SelectMany(e => e.Lines).ToList();
            var owed = Stored<IPayrollCategoryBase>().Where(c => c is IDeductionPayrollCategory || c is IExpensePayrollCategory || c is ITaxPayrollCategory || c is ISuperannuationPayrollCategory).Select(c => c.Id).ToList();
            return Stored<IEmployeePaymentEvent>().Where(p => p.Lines.Any(l => owed.Contains(l.PayrollCategoryId) &&
                !paid.Any(line => line.PayrollCategoryId == l.PayrollCategoryId && line.EmployeePayments.Any(e => e.Id == p.Id)))).Select(p => Summary<IPayLiabilitySummary>(p)).ToList();
        }

        public IEnumerable<IPayLiabilitySummary> GetPayLiabilitySummary(int payLiabilityEventId)
        {
            var lines = Stored<IPayLiabilityEvent>().Where(e => e.Id == payLiabilityEventId).SelectMany(e => e.Lines).ToList();
            return Stored<IEmployeePaymentEvent>().Where(p => lines.Any(l => l.EmployeePayments.Any(e => e.Id == p.Id))).Select(p => Summary<IPayLiabilitySummary>(p)).ToList();
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "GetTimesheetForPayroll")
            {
                return TimesheetWeeks((IList<int>)args[0], ((DateTime)args[1]).Date, ((DateTime)args[2]).Date, (DayOfWeek)args[3]);
            }
            var result = base.Invoke(method, args);
            if (method.Name != "GetEmployeeIdsByPaymentFrequency")
            {
                return result;
            }
            var details = CompanyFile.Entities(typeof(IEmployeePayrollDetails)).Cast<IEmployeePayrollDetails>().ToList();
            var cards = CompanyFile.Entities(typeof(ICard)).Cast<ICard>().ToList();
            return ((IEnumerable<int>)result).Where(id =>
            {
                var paid = details.FirstOrDefault(d => d.EmployeeId == id);
                return (args[0].ToString() == "Group" || (paid != null && paid.PayFrequency.ToString() == args[0].ToString())) &&
                       (!(bool)args[8] || Filtered(paid, cards.FirstOrDefault(c => c.Id == id), args));
            }).ToList();
        }

        /// <summary>Whether the employee is of the basis, status and classifications asked and has one of the values asked of each custom list.</summary>
        private static bool Filtered(IEmployeePayrollDetails paid, ICard card, object[] args)
        {
            Func<int, int?, bool> numbered = (asked, value) => asked == 0 || value == asked - 1;
            Func<object, IEnumerable<int>, bool> anyOf = (asked, values) => asked == null || !((IList<int>)asked).Any() || ((IList<int>)asked).Any(values.Contains);
            return numbered((int)args[1], (int?)paid?.EmploymentBasis) && numbered((int)args[2], (int?)paid?.Status) &&
                   anyOf(args[3], paid?.EmploymentClassificationId == null ? new int[0] : new[] { paid.EmploymentClassificationId.Value }) &&
                   new[] { args[4], args[5], args[6] }.All(list => anyOf(list, card == null ? new List<int>() : card.CustomListValues));
        }

        /// <summary>For each employee listed, a row for each week (from the day weeks start on) in which they have entries or slips dated within the pay period.</summary>
        private List<IPayrollTimesheetSummary> TimesheetWeeks(IList<int> employeeIds, DateTime start, DateTime end, DayOfWeek weekStarts)
        {
            var dated = CompanyFile.Entities(typeof(ITimesheetEntry)).Cast<ITimesheetEntry>().Select(e => Tuple.Create(e.EmployeeId, e.Date.Date))
                .Concat(CompanyFile.Entities(typeof(IActivitySlip)).Cast<IActivitySlip>().Select(s => Tuple.Create(s.ProviderCardId, s.Date.Date))).ToList();
            return employeeIds.SelectMany(id => dated.Where(d => d.Item1 == id && d.Item2 >= start && d.Item2 <= end)
                .Select(d => d.Item2.AddDays(-(((int)d.Item2.DayOfWeek - (int)weekStarts + 7) % 7))).Distinct().OrderBy(week => week)
                .Select(week =>
                {
                    var row = GenericEntity.Create<IPayrollTimesheetSummary>();
                    (row.EmployeeId, row.Date, row.StartDate, row.EndDate) = (id, week, week, week.AddDays(6));
                    return row;
                })).ToList();
        }
    }

    /// <summary>An employee's timesheet summary: the employee's timesheet entries and activity slips within the dates (of the customer given); the previous one: of the week before.</summary>
    public class PresentationTimesheetService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "GetPreviousTimesheetSummary")
            {
                var startDate = ((DateTime)args[1]).Date;
                return Summaries((int)args[0], null, startDate.AddDays(-7), startDate.AddDays(-1));
            }
            return method.Name != "GetTimesheetSummary" ? base.Invoke(method, args) : Summaries((int)args[0], (int?)args[1], ((DateTime)args[2]).Date, ((DateTime)args[3]).Date);
        }

        private List<ITimesheetSummary> Summaries(int employeeId, int? customerId, DateTime start, DateTime end)
        {
            Func<DateTime, int?, bool> within = (date, customer) => date.Date >= start && date.Date <= end && (customerId == null || customer == customerId);
            var entries = CompanyFile.Entities(typeof(ITimesheetEntry)).Cast<ITimesheetEntry>().Where(e => e.EmployeeId == employeeId && within(e.Date, e.CustomerId))
                .Select(e => Summary(e.Id, employeeId, null, e.CustomerId, e.JobId, e.Hours, e.HoursPaid));
            var slips = CompanyFile.Entities(typeof(IActivitySlip)).Cast<IActivitySlip>().Where(s => s.ProviderCardId == employeeId && within(s.Date, s.CustomerId))
                .Select(s => Summary(s.Id, employeeId, s.ActivityId, s.CustomerId, s.JobId, s.UnitCount, null));
            return entries.Concat(slips).ToList();
        }

        private static ITimesheetSummary Summary(int id, int employeeId, int? activity, int? customer, int? job, decimal hour, decimal? hoursPaid)
        {
            var summary = GenericEntity.Create<ITimesheetSummary>();
            (summary.Id, summary.EmployeeId, summary.Activity, summary.Customer, summary.Job, summary.Hour, summary.HoursPaid) = (id, employeeId, activity, customer, job, hour, hoursPaid);
            return summary;
        }
    }

    /// <summary>The payment summary session of a payroll year and specification, or none (the assistant then makes one).</summary>
    public class PaymentSummarySessionService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "GetPaymentSummarySession" ? base.Invoke(method, args) : CompanyFile.Entities(typeof(IPaymentSummarySession)).Cast<IPaymentSummarySession>()
                .FirstOrDefault(s => s.PayrollYear == (int)args[0] && s.ElectronicReportingSpecificationId == (int)args[1]);
        }
    }

    /// <summary>Whether a payment summary session has employees' payment summaries (the assistant's first run has none).</summary>
    public class EmployeePaymentSummaryService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "AreEmployeePaymentSummariesForSession" ? base.Invoke(method, args) : CompanyFile.Entities(typeof(IEmployeePaymentSummary)).Cast<IEmployeePaymentSummary>()
                .Any(s => s.PaymentSummarySessionId == (int)args[0]);
        }
    }

    /// <summary>Stores the NZ add-on's employee payment events, each given back with the id it had in the add-on.</summary>
    public class NZEmployeePaymentEventService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "InsertNZEmployeePaymentEvents" ? base.Invoke(method, args) : ((IEnumerable<INZEmployeePaymentEvent>)args[0])
                .Select(e => Tuple.Create(e.ExternalId, (INZEmployeePaymentEvent)CompanyFile.Insert(e))).ToList();
        }
    }

    /// <summary>The pay events not yet sent: every stored one, as sending them is the new stack's and nothing here records it.</summary>
    public class PayRunService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "GetUnsentPayEvents" ? base.Invoke(method, args) : CompanyFile.Entities(typeof(IEmployeePayEvent)).Cast<IEmployeePayEvent>().ToList();
        }
    }

    /// <summary>A company property the product knows (the STP settings) is the stored one of its name, or none.</summary>
    public class CompanyPropertyService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "GetProperty" || !(args[0] is KnownCompanyProperty) ? base.Invoke(method, args) : CompanyFile.Entities(typeof(ICompanyProperty)).Cast<ICompanyProperty>()
                .FirstOrDefault(p => p.Name == args[0].ToString());
        }
    }

    /// <summary>Whether any employee payment event is stored.</summary>
    public class EmployeePaymentEventService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "HasEvents" ? base.Invoke(method, args) : CompanyFile.Entities(typeof(IEmployeePaymentEvent)).Any();
        }
    }

    /// <summary>Whether any employee's pay history register is stored.</summary>
    public class EmployeePayrollCategoryRegistersService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            return method.Name != "HasRegisters" ? base.Invoke(method, args) : CompanyFile.Entities(typeof(IEmployeePayrollCategoryRegisters)).Any();
        }
    }

    /// <summary>
    /// Links employees to a payroll category: UpdateEmployeesWithPayrollDetailLine adds the line of the category (its user defined kind where the
    /// category is) to the standard pay of each employee added, and removes it from each removed; GetEmployeesWith...DetailLine lists the employees
    /// whose standard pay has the category's line, of either kind.
    /// </summary>
    public class EmployeePayrollDetailsService : GenericService
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var category = args.OfType<IBasicPayrollCategoryRef>().FirstOrDefault();
            if (category == null || !(method.Name == "UpdateEmployeesWithPayrollDetailLine" || method.Name.StartsWith("GetEmployeesWith", StringComparison.Ordinal)))
            {
                return base.Invoke(method, args);
            }
            var details = CompanyFile.Entities(typeof(IEmployeePayrollDetails)).Cast<IEmployeePayrollDetails>().ToList();
            if (method.Name != "UpdateEmployeesWithPayrollDetailLine")
            {
                return details.Where(d => d.StandardPay.Any(l => Links(l, category))).Select(d => d.EmployeeId).ToList();
            }
            var (removed, added) = ((IEnumerable<int>)args[1], (IEnumerable<int>)args[2]);
            foreach (var employee in details)
            {
                foreach (var line in employee.StandardPay.Where(l => removed.Contains(employee.EmployeeId) && Links(l, category)).ToList())
                {
                    employee.StandardPay.Remove(line);
                }
                if (added.Contains(employee.EmployeeId) && !employee.StandardPay.Any(l => Links(l, category)))
                {
                    employee.StandardPay.Add(NewLine(category));
                }
            }
            return null;
        }

        /// <summary>The name of the standard pay line of the category's kind (IEmployeePayrollDetailsUserDefinedDeductionLine).</summary>
        private static string LineName(IBasicPayrollCategoryRef category, bool userDefined)
        {
            return "IEmployeePayrollDetails" + (userDefined ? "UserDefined" : string.Empty) + category.PayrollCategoryType.ToString().Replace("PayrollCategory", string.Empty) + "Line";
        }

        private static PropertyInfo CategoryId(Type line)
        {
            return line.GetProperties().First(p => p.Name.EndsWith("PayrollCategoryId", StringComparison.Ordinal));
        }

        private static bool Links(IEmployeePayrollDetailsLineBase line, IBasicPayrollCategoryRef category)
        {
            return line.GetType().GetInterfaces().Any(i => (i.Name == LineName(category, false) || i.Name == LineName(category, true)) && Equals(CategoryId(i).GetValue(line), category.PayrollCategoryId));
        }

        /// <summary>A line of the category: the business layer's class of the line where it has one, else the generic entity.</summary>
        private static IEmployeePayrollDetailsLineBase NewLine(IBasicPayrollCategoryRef category)
        {
            Func<bool, Type> named = userDefined => typeof(IEmployeePayrollDetailsLineBase).Assembly.GetType(typeof(IEmployeePayrollDetailsLineBase).Namespace + "." + LineName(category, userDefined));
            var type = (category.IsUserDefined ? named(true) : null) ?? named(false);
            var businessClass = type.Assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t) && "I" + t.Name == type.Name);
            var line = (IEmployeePayrollDetailsLineBase)(businessClass != null ? Activator.CreateInstance(businessClass) : GenericEntity.Create(type));
            CategoryId(type).SetValue(line, category.PayrollCategoryId);
            return line;
        }
    }
}
