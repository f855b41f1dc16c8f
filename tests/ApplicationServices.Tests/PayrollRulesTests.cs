/*
 * xUnit tests for the payroll container services. Each test opens a company file with
 * TestCompanyFile.Open and seeds entities with Stored or New, and sometimes company properties or
 * settings. It then calls one container service and checks the returned container, the seeded
 * entities and the calls that RunNewStack.CallsFor recorded for that file. RunNewStack.Holds
 * supplies a canned answer for a named call; without one, the tests expect empty or default
 * answers. The guard paths share AssertRefused, which expects an ArgumentException naming the
 * container parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.MSuper;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>The checks, branches and error paths of the payroll containers, grouped by container.</summary>
public class PayrollRulesTests
{
    [Fact]
    public void SuperannuationFundContainerWithoutAFundIsRefused()
    {
        var service = TestCompanyFile.Open().Service<ISuperannuationFundContainerService>();

        // A container from GetNewContainer has no fund set, so processing it straight away hits
        // the guard.
        AssertRefused("You must provide a SuperannuationFund to process", () => service.ProcessContainer(service.GetNewContainer()));
    }

    [Fact]
    public void PayRunValidationRefusesSomethingThatIsNotADomainObject()
    {
        var service = TestCompanyFile.Open().Service<IPayRunValidationService>();

        // The null is cast to IPayRunValidationReferenceData to select that Validate overload. A
        // plain string is passed where a domain object is expected, and the test expects a
        // NullReferenceException whose message is "entity".
        Assert.Equal("entity", Assert.Throws<NullReferenceException>(() => service.Validate("text", (VALNEVIK.Huxley.API.Projections.IPayRunValidationReferenceData)null)).Message);
    }

    [Fact]
    public void PayrollCategoryContainersWithoutTheirCategoryAreRefused()
    {
        var file = TestCompanyFile.Open();
        var deduction = file.Service<IDeductionPayrollCategoryContainerService>();
        var superannuation = file.Service<ISuperannuationPayrollCategoryContainerService>();

        // Nothing is stored under id 99, so the loaded container holds no deduction category and
        // is refused just as the empty new superannuation container below is.
        AssertRefused("You must provide an deduction payroll category to process", () => deduction.ProcessContainer(deduction.GetContainerObjectById(99)));
        AssertRefused("You must provide an superannuation payroll category to process", () => superannuation.ProcessContainer(superannuation.GetNewContainer()));
    }

    [Fact]
    public void ExpensePayrollCategoryTakesItsBasisAndLimitFromTheCategoryOfTheirKind()
    {
        var file = TestCompanyFile.Open();
        var deduction = file.Stored<IDeductionPayrollCategory>();
        var afterTax = file.Stored<ISuperannuationDeductionAfterTaxPayrollCategory>();
        var expense = file.Stored<IExpensePayrollCategory>();
        // The basis and limit entries each carry a type enum and an id. The enum decides which
        // kind of category the id is looked up as. The basis is a deduction and the limit an
        // after-tax superannuation deduction.
        expense.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum = ExpenseCalculationBasisPayrollCategoryType.Deduction;
        expense.CalculationBasisPayrollCategory.PayrollCategoryId = deduction.Id;
        expense.LimitPayrollCategory.PayrollCategoryTypeEnum = ExpenseLimitPayrollCategoryType.SuperannuationDeductionAfterTax;
        expense.LimitPayrollCategory.PayrollCategoryId = afterTax.Id;

        var loaded = file.Service<IExpensePayrollCategoryContainerService>().GetContainerObjectById(expense.Id);

        // Loading resolves the basis reference into WagesPayrollCategory and the limit reference
        // into LimitPayrollCategory, as the very instances stored above.
        Assert.Equal((deduction, afterTax), (loaded.WagesPayrollCategory, loaded.LimitPayrollCategory));
    }

    [Fact]
    public void SuperannuationPayrollCategorySavesADeductionThroughItsOwnServiceAndRefusesOtherKinds()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ISuperannuationPayrollCategoryContainerService>();
        // This factory returns a container whose category is an after-tax superannuation
        // deduction.
        var container = service.GetNewSuperannuationDeductionAfterTaxServiceContainerObject(null).ObjectContainer;

        service.ProcessContainer(container);
        // Saving goes through the after-tax deduction service, which must then return the same
        // instance by its id.
        Assert.Same(container.SuperannuationPayrollCategory, file.Service<ISuperannuationDeductionAfterTaxPayrollCategoryService>().GetItemById(container.SuperannuationPayrollCategory.Id));

        container.SuperannuationPayrollCategory = file.New<ISuperannuationPayrollCategory>();
        // A plain superannuation category in the same container is not saved; the test expects a
        // general Exception whose message starts with the quoted text.
        Assert.StartsWith("By design this method does not support saving", Assert.Throws<Exception>(() => service.ProcessContainer(container)).Message);
    }

    [Fact]
    public void PayRunContainerStartsNothingWithoutParameters()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPayRunContainerService>();

        // Both start calls return null when given no parameters, and neither may reach the new
        // stack.
        Assert.Null(service.StartPayRun(null, null));
        Assert.Null(service.EnhancePayrunCalculateStartPayrun(null, null));
        Assert.Empty(RunNewStack.CallsFor(file));
    }

    [Fact]
    public void ProcessEmployeePaymentsWithinTheCurrentPayrollYearClosesNoYear()
    {
        var file = TestCompanyFile.Open();
        // The payment date below falls in 2026, the current payroll year. So the only new stack
        // call expected is the one that executes the pay run.
        file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear = 2026;
        var service = file.Service<IProcessEmployeePaymentsContainerService>();
        var container = service.GetNewContainer();
        container.PayRun = GenericEntity.Create<VALNEVIK.Huxley.API.DTO.IPayRun>();
        container.PayRun.PaymentDate = new DateTime(2026, 6, 30);

        service.ProcessEmployeePayments(container);

        Assert.Equal("InvokeExecutePayRunProcess", Assert.Single(RunNewStack.CallsFor(file)).Key);
    }

    [Fact]
    public void ProcessPayrollWithoutCurrentEmployeesSavesThePayRunButDoesNotMakeItActive()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IProcessPayrollContainerService>();
        var container = service.GetContainerObjectByFilter(null, GenericEntity.Create<IProcessPayrollFilter>()).ObjectContainer;
        container.ProcessPayrollFilter = GenericEntity.Create<IProcessPayrollFilter>();
        container.IsSavePayRunTemplates = true;

        // The filter is empty and the file holds no employees. The call still returns true, but it
        // reports PAYROLL_PROCESS_NO_CURRENT_EMPLOYEES in result.ValidationCodes.
        Assert.True(service.ProcessContainer(container, out _, out var payRun, out var result));

        Assert.Equal(ValidationCodes.PAYROLL_PROCESS_NO_CURRENT_EMPLOYEES, result.ValidationCodes);
        // The pay run is saved, so it is no longer new, yet ActivePayRunId stays null.
        Assert.False(payRun.IsNew);
        Assert.Null(file.Service<IPayrollSettingsService>().GetPayrollSettings().ActivePayRunId);
        // A new container carries no PayrollRun and is refused by the guard.
        AssertRefused("You must provide a PayrollRun to process", () => service.ProcessContainer(service.GetNewContainer()));
    }

    [Fact]
    public void ProcessPayrollReopensTheActivePayRunWithItsFilter()
    {
        var file = TestCompanyFile.Open();
        var cardList = CustomListValue(file, CustomListType.CARD, 2);
        var payRun = file.Stored<IPayRun>();
        (payRun.PayPeriodStart, payRun.PayPeriodEnd, payRun.EmployeeId) = (new DateTime(2025, 3, 3), new DateTime(2025, 3, 9), 42);
        payRun.Filter = file.Service<IIntPayRunService>().GetNewProcessPayrollEmployeeFilter();
        payRun.Filter.CustomListValues.Add(GenericEntity.Create<IPayRunCustomListValue>());
        payRun.Filter.CustomListValues[0].CustomListValueId = cardList.Id;
        payRun.Filter.EmploymentClassifications.Add(GenericEntity.Create<IPayRunEmployeeClassification>());
        payRun.Filter.EmploymentClassifications[0].EmploymentClassificationId = 5;
        file.Service<IPayrollSettingsService>().GetPayrollSettings().ActivePayRunId = payRun.Id;
        var template = file.Stored<IEmployeePaymentTemplate>();
        template.PayRunId = payRun.Id;
        // This second template points at a different pay run id, so it must not appear in the
        // summary.
        file.Stored<IEmployeePaymentTemplate>().PayRunId = payRun.Id + 1;
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        // The copying from the active pay run into the filter is checked under IsFirstLoad set to
        // true.
        filter.IsFirstLoad = true;

        var container = file.Service<IProcessPayrollContainerService>().GetContainerObjectByFilter(null, filter).ObjectContainer;

        Assert.True(container.IsActivePayRun);
        Assert.Same(payRun, container.PayrollRun);
        Assert.Equal((new DateTime(2025, 3, 3), new DateTime(2025, 3, 9), 42), (filter.PayPeriodStart, filter.PayPeriodEnd, filter.PayEmployeeId));
        Assert.Equal(new[] { 5 }, filter.EmploymentClassificationFilter);
        // ListIndex 2 maps to CustomList3Filter, while CustomList1Filter stays empty.
        Assert.Equal(new[] { cardList.Id }, filter.CustomList3Filter);
        Assert.Empty(filter.CustomList1Filter);
        // Only the template whose PayRunId matches the active pay run is summarised, and it is
        // also indexed by id in AllValidatedTemplates.
        Assert.Equal(new[] { (template.Id, payRun.Id) }, container.EmployeePaymentTemplateSummary.Select(t => (t.EmployeePaymentTemplateId, t.PayRunId)));
        Assert.Same(template, container.AllValidatedTemplates[template.Id]);
    }

    [Fact]
    public void ProcessPayrollPaysOneEmployeeWeeklyWhenAGroupIsNotChosen()
    {
        var file = TestCompanyFile.Open();
        var properties = file.Service<ICompanyPropertyService>();
        // MultipleEmployees is 1 and PayFreq is Group. The composite is then expected to report
        // individual selection 1 with Weekly frequency rather than Group.
        properties.InsertProperty(properties.GetNewCompanyPropertyInt("MultipleEmployees", 1));
        properties.InsertProperty(properties.GetNewCompanyPropertyInt("PayFreq", (int)EmployeePaymentFrequency.Group));

        var container = file.Service<IProcessPayrollContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal((1, EmployeePaymentFrequency.Weekly), (container.IsIndividualEmployeeSelection, container.FrequencyOptions));
    }

    [Fact]
    public void PayLiabilitiesSkipPaymentsThatAreGoneAndSuperannuationOfNoKind()
    {
        var file = TestCompanyFile.Open();
        var payment = file.Stored<IEmployeePaymentEvent>();
        var service = file.Service<IPayLiabilitiesContainerService>();
        var container = service.GetNewContainer();
        // The expense row lists one stored payment and the unknown id 99. The superannuation row
        // names category 12, for which nothing is stored.
        container.RowList = new[]
        {
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Expense, PayrollCategoryId = 11, ListOfEmployeePaymentsId = new List<int> { payment.Id, 99 } },
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Superannuation, PayrollCategoryId = 12, ListOfEmployeePaymentsId = new List<int> { payment.Id } }
        };

        service.ProcessContainer(container);

        // Id 99 is dropped, so the expense row resolves to the single stored payment.
        Assert.Equal(new[] { payment }, container.RowList.First().ListOfEmployeePayments);
        // The event ends up with exactly one line, an expense line; the superannuation row adds
        // none.
        Assert.IsAssignableFrom<IPayLiabilityEventExpenseLine>(Assert.Single(container.PayLiabilityEvent.Lines));
        // For the ids of one stored payment and one unknown id, the test expects the result 1.
        Assert.Equal(1, service.IsLinesToEventDeleted(new[] { payment.Id, 99 }));
        // Id 99 loads a container with no event, which the guard refuses.
        AssertRefused("You must provide an Pay Liabilities Event to process", () => service.ProcessContainer(service.GetContainerObjectById(99)));
    }

    [Fact]
    public void PayEmployeeTemplateSetsThePaymentMethodAndTheThreeAllocations()
    {
        var file = TestCompanyFile.Open();
        var cards = file.Service<ICardService>();
        var employee = (IEmployee)file.Stored<ICard>(cards.GetNewEmployee());
        var cash = cards.GetNewEmployeePayAllocation();
        // The employee starts with allocations under keys 1 and 3. The update then supplies keys 1
        // and 2.
        employee.PayAllocations[1] = cash;
        employee.PayAllocations[3] = cards.GetNewEmployeePayAllocation();
        var service = file.Service<IPayEmployeeTemplateContainerService>();

        service.UpdateEmployeePaymentDetails(employee.Id, PayMethod.DirectDeposit, new Dictionary<int, IEmployeePaymentTemplateAllocation>
        {
            { 1, Allocation(AllocationType.Percentage, 60m, "111") },
            { 2, Allocation(AllocationType.FixedAmount, 40m, "222") }
        });

        Assert.Equal(PayMethod.DirectDeposit, employee.PaymentMethod);
        // After the update the keys are exactly 1 and 2. Key 3 is removed and key 2 is added.
        Assert.Equal(new[] { 1, 2 }, employee.PayAllocations.Keys.OrderBy(k => k));
        // The allocation under key 1 stays the same object and takes the new type, amount and
        // account number.
        Assert.Same(cash, employee.PayAllocations[1]);
        Assert.Equal((AllocationType.Percentage, 60m, "111"), (cash.AllocationType, cash.AllocationAmount, cash.BankingDetails.AccountNumber));
        Assert.Equal((AllocationType.FixedAmount, 40m, "222"), (employee.PayAllocations[2].AllocationType, employee.PayAllocations[2].AllocationAmount, employee.PayAllocations[2].BankingDetails.AccountNumber));
        // An unknown employee id makes the update throw HuxleyDataNotFoundException, even with an
        // empty allocation map.
        Assert.Throws<HuxleyDataNotFoundException>(() => service.UpdateEmployeePaymentDetails(99, PayMethod.Cash, new Dictionary<int, IEmployeePaymentTemplateAllocation>()));
    }

    /// <summary>
    /// Builds an allocation of the given type and amount. It assumes BankingDetails is already
    /// present on a created entity.
    /// </summary>
    private static IEmployeePaymentTemplateAllocation Allocation(AllocationType type, decimal amount, string accountNumber)
    {
        var allocation = GenericEntity.Create<IEmployeePaymentTemplateAllocation>();
        (allocation.AllocationType, allocation.AllocationAmount, allocation.BankingDetails.AccountNumber) = (type, amount, accountNumber);
        return allocation;
    }

    [Fact]
    public void PaymentSummaryAssistantHandsOnlyNewEmployeeSummariesToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPaymentSummaryAssistantContainerService>();
        var fresh = file.New<IEmployeePaymentSummary>();

        // When only new summaries are passed, one InvokeSavePaymentSummaryProcess call is
        // recorded, with the list as argument 1. The summary is still new afterwards.
        service.SavePaymentSummaryEmployeeData(new[] { fresh });
        var call = Assert.Single(RunNewStack.CallsFor(file));
        Assert.Equal("InvokeSavePaymentSummaryProcess", call.Key);
        Assert.Equal(new[] { fresh }, (IEnumerable<IEmployeePaymentSummary>)call.Value[1]);
        Assert.True(fresh.IsNew);

        var stored = file.Stored<IEmployeePaymentSummary>();
        // With a stored summary in the list, no further new stack call is made, the fresh summary
        // is saved, and the container returns both in order.
        var container = service.SavePaymentSummaryEmployeeData(new[] { stored, fresh });
        Assert.Single(RunNewStack.CallsFor(file));
        Assert.False(fresh.IsNew);
        Assert.Equal(new[] { stored, fresh }, container.EmployeePaymentSummaries);
    }

    [Fact]
    public void PaySuperannuationReversalIsSavedWithoutRegisteringEmployeesAndItsBatchIsRefreshed()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPaySuperannuationContainerService>();
        var container = service.GetNewContainer();
        container.PaySuperannuationEvent = file.New<IPaySuperannuationEvent>();
        // A non-null ReversedPaySuperannuationEventId marks the event as a reversal.
        container.PaySuperannuationEvent.ReversedPaySuperannuationEventId = 7;
        var batch = GenericEntity.Create<ISuperBatchPayment>();
        (batch.BatchPaymentId, batch.BatchPaymentStatus) = (Guid.NewGuid(), "Pending");

        service.ProcessContainer(container);
        var payments = service.CopyPaySuperContainerToManagePaymentsContainer(new PaySuperannuationContainer { BatchPayment = batch, AuthenticationToken = "token" });

        // Across ProcessContainer and the copy call, the recorded calls are InvokeLoadSuperSummary
        // then InvokeSaveSuperannuationEvent, and nothing for registering employees.
        Assert.Equal(new[] { "InvokeLoadSuperSummary", "InvokeSaveSuperannuationEvent" }, RunNewStack.CallsFor(file).Select(c => c.Key));
        // The batch's id and status are queued for refresh as one entry, and the authentication
        // token is carried across.
        var refresh = Assert.Single(payments.BatchPaymentIdsToRefresh);
        Assert.Equal((batch.BatchPaymentId, "Pending", "token"), (refresh.BatchPaymentId, refresh.Status, payments.AuthenticationToken));
        AssertRefused("You must provide an Pay Superannuation Event to process", () => service.ProcessContainer(service.GetNewContainer()));
    }

    [Fact]
    public void PaySuperannuationReversalOffersTheEventAgainAsANewReversalOfNegatedAmounts()
    {
        var file = TestCompanyFile.Open();
        var paid = file.Stored<IPaySuperannuationEvent>();
        (paid.EventId, paid.DateOccurred) = ("SP0004", new DateTime(2025, 7, 28));
        var line = GenericEntity.Create<IPaySuperSummaryProjection>();
        line.Amount = 412.5m;
        // The canned result answers InvokeLoadSuperSummaryForId with the paid event and one
        // summary line of 412.5.
        RunNewStack.Holds(file, "InvokeLoadSuperSummaryForId", new PaySuperannuationContainerResult { PaySuperannuationEvent = paid, PaySuperannuationSummaryList = new List<IPaySuperSummaryProjection> { line } });

        var container = file.Service<IPaySuperannuationContainerService>().GetReversalCompositeObjectById(null, paid.Id).ObjectContainer;

        var reversal = container.PaySuperannuationEvent;
        // The reversal is a new event flagged IsReversal and linked to the paid event's id. It has
        // no EventId of its own yet.
        Assert.Equal((true, true, (int?)paid.Id, (string)null), (reversal.IsNew, reversal.IsReversal, reversal.ReversalBusinessEventId, reversal.EventId));
        // The memo names the original EventId and its date in short date format ("d") under the
        // file's culture.
        Assert.Equal("Reversal of SP0004 dated " + new DateTime(2025, 7, 28).ToString("d", file.Culture.CultureInfo), reversal.Memo);
        // Each summary amount is negated, so 412.5 becomes -412.5.
        Assert.Equal(-412.5m, Assert.Single(container.PaySuperannuationSummaryList).Amount);
    }

    [Fact]
    public void TimesheetRowGivenAnActivityTurnsItsTimesheetDaysIntoActivitySlips()
    {
        var file = TestCompanyFile.Open();
        var monday = new DateTime(2025, 3, 3);
        var entry = PayrollTests.Entry(file, 6m, 0m);
        var activity = file.Stored<IActivity>();
        var service = file.Service<ITimesheetEntryContainerService>();
        var container = service.GetNewContainer();
        (container.SelectedEmployeeId, container.StartDate) = (42, monday);
        // Day2 is linked to an existing timesheet entry and Day5 is flagged dirty. With an
        // activity given, both become activity slips.
        container.TimesheetRows = new[] { new TimesheetContainerRow { IsActivityNull = true, Activity = activity, Day2 = 6m, Day2Id = entry.Id, Day5 = 1m, IsDay5Dirty = true } };

        service.ProcessContainer(container);

        // The existing timesheet entry is removed rather than kept.
        Assert.Empty(file.Entities(typeof(ITimesheetEntry)));
        // DayN is dated StartDate plus N-1 days. So Day2 falls on Tuesday 4 March and Day5 on
        // Friday 7 March.
        Assert.Equal(new[] { monday.AddDays(1), monday.AddDays(4) }, file.Entities(typeof(IActivitySlip)).Cast<IActivitySlip>().Select(s => s.Date).OrderBy(d => d));
        // A new container has no TimesheetRows and is refused.
        AssertRefused("You must provide TimesheetRows to process", () => service.ProcessContainer(service.GetNewContainer()));
    }

    [Fact]
    public void TimesheetSlipOfANonChargeableActivityLosesItsBilling()
    {
        var file = TestCompanyFile.Open();
        var activity = file.Stored<IActivity>();
        var slip = file.Stored<IActivitySlip>();
        (slip.Rate, slip.AdjustmentAmount, slip.AlreadyBilledCount) = (90m, 15m, 2m);
        var service = file.Service<ITimesheetEntryContainerService>();
        var container = service.GetNewContainer();
        container.TimesheetRows = new[] { new TimesheetContainerRow { Activity = activity, JobId = 3, Day1 = 5m, Day1Id = slip.Id, IsDay1Dirty = true } };

        service.ProcessContainer(container);

        // Processing takes the units from Day1 (5) and the job id from the row (3), and zeroes the
        // three billing values.
        Assert.Equal((0m, 0m, 0m, 5m, (int?)3), (slip.Rate, slip.AdjustmentAmount, slip.AlreadyBilledCount, slip.UnitCount, slip.JobId));
        // The slip id goes in the first array, and deleting it leaves no activity slips.
        service.DeleteTimesheets(new[] { slip.Id }, new int[0]);
        Assert.Empty(file.Entities(typeof(IActivitySlip)));
    }

    [Fact]
    public void ProcessEmployeePaymentsSendsEachPayRunOfUnsentPayEventsOnceWithItsPaymentDate()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IProcessEmployeePaymentsContainerService>();
        var (march, april) = (Payment(file, new DateTime(2025, 3, 14)), Payment(file, new DateTime(2025, 4, 11)));
        var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
        // The first pay run has two pay events for the March payment and the second one has a
        // single event, so duplicates must collapse.
        foreach (var (payRun, payment) in new[] { (first, march), (first, march), (second, april) })
        {
            var payEvent = file.Stored<IEmployeePayEvent>();
            (payEvent.PayrunId, payEvent.EmployeePaymentEventId) = (payRun, payment.Id);
        }
        var sendAll = new SendAllPayEventsContainer { AuthToken = "token", Username = "Alex" };

        // Without the company properties set below, sending makes no new stack call.
        service.ProcessSendAllPayEvents(sendAll);
        Assert.Empty(RunNewStack.CallsFor(file));
        var properties = file.Service<ICompanyPropertyService>();
        // PayFreq 1 and the STP phase 2 setting turn sending on.
        properties.InsertProperty(properties.GetNewCompanyPropertyInt("PayFreq", 1));
        properties.InsertProperty(properties.GetNewCompanyPropertyBool(KnownCompanyProperty.STPPhase2Setting.ToString(), true));
        service.ProcessSendAllPayEvents(sendAll);

        var sent = RunNewStack.CallsFor(file).Select(c => (c.Key, (SendPayEventContainer)c.Value[1])).ToList();
        Assert.All(sent, s => Assert.Equal(("InvokeSendPayEventProcess", "token", "Alex"), (s.Key, s.Item2.AuthToken, s.Item2.Username)));
        // One call per distinct pay run, in order, each dated with its payment's DateOccurred and
        // carrying the token and username.
        Assert.Equal(new[] { (first, march.DateOccurred), (second, april.DateOccurred) }, sent.Select(s => (s.Item2.PayrunId, s.Item2.PaymentDate)));
    }

    /// <summary>
    /// Stores a payment event with the given date, for linking pay events to it.
    /// </summary>
    private static IEmployeePaymentEvent Payment(CompanyFile file, DateTime date)
    {
        var payment = file.Stored<IEmployeePaymentEvent>();
        payment.DateOccurred = date;
        return payment;
    }

    [Fact]
    public void CloseAPayrollYearShowsThatPaymentsAndPayHistoryAreKept()
    {
        var file = TestCompanyFile.Open();
        file.Stored<IEmployeePaymentEvent>();
        file.Stored<IEmployeePayrollCategoryRegisters>();

        var container = file.Service<ICloseAPayrollYearContainerService>().GetCompositeObject().ObjectContainer;

        // One stored payment event and one stored register are enough for both flags to be true.
        Assert.True(container.HasEvents && container.HasRegisters);
    }

    [Fact]
    public void PaymentSummaryAssistantOpensTheSessionOfThePayrollYearOrStartsOne()
    {
        var file = TestCompanyFile.Open();
        var settings = file.Service<IPayrollSettingsService>().GetPayrollSettings();
        var specification = file.Stored<IElectronicReportingSpecification>();
        specification.ElectronicReportingSpecificationDataTemplateId = file.Stored<IElectronicReportingSpecificationDataTemplate>().Id;
        var lastYears = file.Stored<IPaymentSummarySession>();
        (lastYears.PayrollYear, lastYears.ElectronicReportingSpecificationId) = (2024, specification.Id);
        var service = file.Service<IPaymentSummaryAssistantContainerService>();

        settings.CurrentYear = 2025;
        // For 2025 no session exists yet, so a new session for 2025 is started and IsFirstRun is
        // true.
        var container = service.GetNewContainer();
        Assert.Equal((true, true, 2025, specification.Id), (container.IsFirstRun, container.PaymentSummarySession.IsNew, container.PaymentSummarySession.PayrollYear, container.PaymentSummarySession.ElectronicReportingSpecificationId));

        settings.CurrentYear = 2024;
        // An employee summary now belongs to the 2024 session. With CurrentYear 2024, that session
        // is reopened and IsFirstRun is false.
        file.Stored<IEmployeePaymentSummary>().PaymentSummarySessionId = lastYears.Id;
        container = service.GetNewContainer();
        Assert.Equal((false, lastYears), (container.IsFirstRun, container.PaymentSummarySession));
    }

    [Fact]
    public void PayrollStatusesAndPaySuperannuationReversalTakeTheNewStacksEmptyAnswerWhenItHoldsNone()
    {
        var file = TestCompanyFile.Open();
        // With STP registration on and nothing held by RunNewStack, every status call below gets
        // the empty answer.
        file.Service<ICompanyPreferencesService>().GetPreferences().IsStpRegistered = true;
        var paySuper = file.Service<IPaySuperannuationContainerService>();

        // The empty answers are NoneYet for the pay run status, false for readiness and the
        // default value of each superannuation status enum.
        Assert.Equal(StpPayRunStatus.NoneYet, file.Service<IPayEmployeeContainerService>().GetStpPayRunStatus(7, "token"));
        Assert.False(file.Service<IProcessPayrollContainerService>().GetIsStpPreviousBmsIdReady("token"));
        Assert.Equal(default(LiveSuperServiceRegisterStatus), paySuper.CheckAndUpdateLiveSuperRegistrationStatus());
        Assert.Equal(default(LiveSuperServiceAvailabilityStatus), paySuper.CheckAvailabilityOfSuperService());
        // Even with no loaded event, the reversal container is flagged IsReversal and has an empty
        // summary list.
        var reversal = paySuper.GetReversalCompositeObjectById(null, 7).ObjectContainer;
        Assert.True(reversal.PaySuperannuationEvent.IsReversal);
        Assert.Empty(reversal.PaySuperannuationSummaryList);
    }

    /// <summary>
    /// Stores a custom list of the given type and index with one value in it, and returns that
    /// value.
    /// </summary>
    private static ICustomListValue CustomListValue(CompanyFile file, CustomListType type, int listIndex)
    {
        var list = file.Stored<ICustomList>();
        (list.Type, list.ListIndex) = (type, listIndex);
        var value = file.Stored<ICustomListValue>();
        value.CustomListId = list.Id;
        return value;
    }

    /// <summary>
    /// The guard error must name the container parameter. The message is compared with the "
    /// (Parameter 'container')" suffix that ArgumentException.Message adds when ParamName is set.
    /// </summary>
    internal static void AssertRefused(string message, Action process)
    {
        var error = Assert.Throws<ArgumentException>(process);
        Assert.Equal((message + " (Parameter 'container')", "container"), (error.Message, error.ParamName));
    }
}
