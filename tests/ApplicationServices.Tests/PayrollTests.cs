/*
 * Exercises the payroll container services end to end against a company file from
 * TestCompanyFile.Open. Each test seeds entities with file.Stored or file.New and resolves a
 * service with file.Service. It then asserts either on the container the service returns or on
 * what is stored after ProcessContainer. Work a service hands to other components is read back
 * afterwards from RunNewStack.CallsFor and GenericService.CallsFor as ordered name and argument
 * pairs, so tests can check both the order of those calls and the objects passed. Private helpers
 * at the end seed timesheet entries, activity slips, custom lists, described lookups and payment
 * summary templates for the tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Payroll;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ReplacementServers;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using Xunit;

namespace ApplicationServices.Tests;

/// <summary>One test a payroll service, through Application.CreateService on an AccountRight (Australia) company file.</summary>
public class PayrollTests
{
    /// <summary>
    /// The assertion compares the Ids as a sequence, so it checks that both classifications are
    /// listed and that they come back in the order they were stored.
    /// </summary>
    [Fact]
    public void EmploymentClassificationListContainerListsTheClassifications()
    {
        var file = TestCompanyFile.Open();
        // Tuple elements are evaluated left to right, so casual is stored before permanent; the
        // expected Id order in the assertion depends on that.
        var (casual, permanent) = (file.Stored<IEmploymentClassification>(), file.Stored<IEmploymentClassification>());

        var container = file.Service<IEmploymentClassificationListContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { casual.Id, permanent.Id }, container.EmploymentClassifications.Select(c => c.Id));
    }

    [Fact]
    public void SuperannuationFundListContainerListsTheFunds()
    {
        var file = TestCompanyFile.Open();
        // Same left-to-right storage as above: first is stored before second, and the assertion
        // expects the funds in that order.
        var (first, second) = (file.Stored<ISuperannuationFund>(), file.Stored<ISuperannuationFund>());

        var container = file.Service<ISuperannuationFundListContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { first.Id, second.Id }, container.SuperannuationFunds.Select(f => f.Id));
    }

    [Fact]
    public void ItemListContainerListsTheItemsOfTheDescriptionAndSupplierAskedFor()
    {
        // Four items are stored, and only one of them should match all three criteria asked for
        // below.
        var file = TestCompanyFile.Open();
        var supplier = file.Stored<ICard>();
        supplier.CompanyName = "Acme Parts";
        // Stores an item and sets its name, supplier Id and supplier item number in one tuple
        // assignment; a null supplierId gives an item with no supplier.
        IItem Item(string name, int? supplierId, string supplierItemNumber)
        {
            var item = file.Stored<IItem>();
            (item.ItemName, item.PurchasedItem.SupplierId, item.PurchasedItem.SupplierItemNumber) = (name, supplierId, supplierItemNumber);
            return item;
        }
        // Only this item matches every criterion. The next has no supplier, the gadget has the
        // wrong name, and the red widget has item number W-12.
        var widget = Item("Blue widget", supplier.Id, "W-11");
        Item("Blue widget", null, "W-11");
        Item("Gadget", supplier.Id, "W-11");
        Item("Red widget", supplier.Id, "W-12");
        var service = file.Service<IItemListContainerService>();

        // Asks for description "widget", supplier "acme" and supplier item number "W-11".
        // Lowercase "acme" is expected to match the company name "Acme Parts", so supplier
        // matching is by part of the name and ignores case.
        var composite = service.GetItemListContainer(default(ItemType), "widget", "acme", "W-11");

        Assert.Equal(new[] { widget.Id }, composite.ObjectContainer.ItemList.Select(i => i.Id));
        // With every criterion null no filtering applies, and all four items are expected back,
        // including the one with no supplier.
        Assert.Equal(4, service.GetItemListContainer(default(ItemType), null, null, null).ObjectContainer.ItemList.Count());
    }

    [Fact]
    public void JobListContainerListsTheStoredJobs()
    {
        var file = TestCompanyFile.Open();
        // Both jobs are stored in array order, and the container is expected to list them in that
        // same order.
        var jobs = new[] { file.Stored<IJob>(), file.Stored<IJob>() };

        var container = file.Service<IJobListContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(jobs.Select(j => j.Id), container.Jobs.Select(j => j.Id));
    }

    [Fact]
    public void SalesAndPurchasesInfoContainerListsEachListInDescriptionOrder()
    {
        var file = TestCompanyFile.Open();
        // Courier is stored before Air, yet the first assertion expects Air first. This checks
        // that shipping methods are ordered by description rather than by storage.
        var courier = Described<IShippingMethod>(file, "Courier");
        var air = Described<IShippingMethod>(file, "Air");
        var cash = Described<IPaymentMethod>(file, "Cash");
        var thanks = Described<IComment>(file, "Thanks");
        var radio = Described<IReferralSource>(file, "Radio");

        // One container carries four separate lists. Each is filled from its own entity type,
        // seeded through the Described helper.
        var container = file.Service<ISalesAndPurchasesInfoContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { (air.Id, "Air"), (courier.Id, "Courier") }, container.ShippingMethods.Select(m => (m.Id, m.Description)));
        // Each of the other three lists holds exactly one entry, so Single also checks that
        // entries of another lookup type do not leak into them.
        Assert.Equal((cash.Id, "Cash"), container.PaymentMethods.Select(m => (m.Id, m.Description)).Single());
        Assert.Equal((thanks.Id, "Thanks"), container.Comments.Select(c => (c.Id, c.Description)).Single());
        Assert.Equal((radio.Id, "Radio"), container.ReferralSources.Select(r => (r.Id, r.Description)).Single());
    }

    [Fact]
    public void PrintPaySlipsAdvancedFiltersOfferTheEmployeeCustomLists()
    {
        var file = TestCompanyFile.Open();
        // The Employees list is kept, since it is the only one the container is expected to offer.
        var employees = CustomList(file, CustomListType.Employees);
        // A list of another type is stored as well, so the assertion shows that only lists of type
        // Employees are offered to the pay slip filters.
        CustomList(file, CustomListType.SuperannuationContributionTypes);

        var container = file.Service<IPrintPaySlipsAdvancedFiltersContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { employees }, container.CustomLists);
    }

    [Fact]
    public void PrintSuperannuationChoiceFormOffersTheContributionTypeLists()
    {
        var file = TestCompanyFile.Open();
        CustomList(file, CustomListType.Employees);
        // The mirror of the previous test: here the Employees list must be left out and only the
        // contribution type list offered.
        var contributions = CustomList(file, CustomListType.SuperannuationContributionTypes);

        var container = file.Service<IPrintSuperannuationChoiceFormContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(new[] { contributions }, container.CustomList);
    }

    [Fact]
    public void SuperannuationFundContainerLoadsTheFundAndHandsItToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var fund = file.Stored<ISuperannuationFund>();
        var service = file.Service<ISuperannuationFundContainerService>();

        // Loads by the fund's Id, with a null first argument and true. The container is expected
        // to hold the very fund instance stored above, an empty product list and no product load
        // failure.
        var container = service.GetCompositeObjectById(null, fund.Id, true).ObjectContainer;

        Assert.Same(fund, container.SuperannuationFund);
        Assert.Empty(container.SuperannuationProducts);
        Assert.False(container.FailedToLoadSuperProducts);
        // Processing the unchanged container is expected to succeed and to return an empty result
        // list.
        Assert.True(service.ProcessContainer(container, out var results));
        Assert.Empty(results);
    }

    [Fact]
    public void DeductionPayrollCategorySavesAndLoadsWithItsBasisAndLimit()
    {
        var file = TestCompanyFile.Open();
        var group = file.Stored<IWagesGroupPayrollCategory>();
        var wages = file.Stored<IWagesPayrollCategory>();
        var service = file.Service<IDeductionPayrollCategoryContainerService>();
        // A new container starts with a new deduction category. Only its calculation basis and
        // limit are filled in before saving.
        var container = service.GetNewContainer();
        // The basis type is set to wages group. On reload this type decides which property
        // receives the category: WagesGroupPayrollCategory is filled and WagesPayrollCategory
        // stays null.
        container.DeductionPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum = DeductionCalculationBasisPayrollCategoryType.WagesGroup;
        container.DeductionPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId = group.Id;
        // The limit type is left at its default. The limit Id points at a plain wages category,
        // which on reload lands in LimitPayrollCategory with LimitGroupPayrollCategory null.
        container.DeductionPayrollCategory.LimitPayrollCategory.PayrollCategoryId = wages.Id;

        Assert.True(service.ProcessContainer(container, out _));

        // ProcessContainer gives the new category its Id, so loading by that Id must find a record
        // that is no longer new.
        var loaded = service.GetContainerObjectById(container.DeductionPayrollCategory.Id);
        Assert.False(loaded.DeductionPayrollCategory.IsNew);
        // Comparing the four properties as one tuple checks both which ones are filled and which
        // stay null, in a single assertion.
        Assert.Equal((group, null, wages, null), (loaded.WagesGroupPayrollCategory, loaded.WagesPayrollCategory, loaded.LimitPayrollCategory, loaded.LimitGroupPayrollCategory));
    }

    [Fact]
    public void DeductionPayrollCategoryLinkedToAnEmployeeShowsInTheirStandardPayOnReload()
    {
        var file = TestCompanyFile.Open();
        var (ada, bob) = (file.Stored<IEmployee>(), file.Stored<IEmployee>());
        foreach (var employee in new[] { ada, bob })
        {
            // Each employee gets a payroll details record keyed by their Id. The standard pay
            // checked at the end is read back through those records.
            file.Stored<IEmployeePayrollDetails>().EmployeeId = employee.Id;
        }
        var service = file.Service<IDeductionPayrollCategoryContainerService>();
        // The add list names both employees and the remove list is empty, so the first save links
        // the deduction to both.
        var container = service.GetNewContainer();
        (container.AddLinkedEmployees, container.RemoveLinkedEmployees) = (new List<int> { ada.Id, bob.Id }, new List<int>());
        Assert.True(service.ProcessContainer(container, out _));
        var id = container.DeductionPayrollCategory.Id;

        // After a reload, only bob is removed. The expected end state is one deduction line for
        // ada pointing at the category and none for bob, so removal must undo bob's link and leave
        // ada's alone.
        var reloaded = service.GetContainerObjectById(id);
        (reloaded.AddLinkedEmployees, reloaded.RemoveLinkedEmployees) = (new List<int>(), new List<int> { bob.Id });
        Assert.True(service.ProcessContainer(reloaded, out _));

        var details = file.Service<IEmployeePayrollDetailsService>();
        // Assert.Single checks ada has exactly one standard pay line. IsAssignableFrom then checks
        // it is a deduction line and returns it typed as one.
        var line = Assert.IsAssignableFrom<IEmployeePayrollDetailsDeductionLine>(Assert.Single(details.GetEmployeePayrollDetailsByEmployee(ada.Id).StandardPay));
        Assert.Equal(id, line.DeductionPayrollCategoryId);
        Assert.Empty(details.GetEmployeePayrollDetailsByEmployee(bob.Id).StandardPay);
    }

    [Fact]
    public void EntitlementPayrollCategorySavesItsExemptionsAndLoadsItsBasis()
    {
        var file = TestCompanyFile.Open();
        var hours = file.Stored<IHourlyGroupPayrollCategory>();
        var service = file.Service<IEntitlementPayrollCategoryContainerService>();
        // The calculation basis is an hourly group category. On reload this fills
        // HourlyGroupPayrollCategory and leaves WagesPayrollCategory null.
        var container = service.GetNewContainer();
        container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum = EntitlementCalculationBasisPayrollCategoryType.HourlyGroupPayrollCategory;
        container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId = hours.Id;
        // Each pair is a payroll category Id and a type number. On reload each pair is expected
        // back as an exempt category with the same Id, and its type enum cast to the same int, in
        // the same order.
        container.ExemptList = new[] { Tuple.Create(5, 1), Tuple.Create(7, 2) };
        // Employee 9 exists only as the EmployeeId of a payroll details record. Linking it must
        // make SelectedEmployees read back exactly that one Id after the reload.
        var employee = file.Stored<IEmployeePayrollDetails>();
        (employee.EmployeeId, container.AddLinkedEmployees, container.RemoveLinkedEmployees) = (9, new List<int> { 9 }, new List<int>());

        Assert.True(service.ProcessContainer(container, out _));

        var loaded = service.GetContainerObjectById(container.PayrollCategory.Id);
        Assert.Equal(new[] { (5, 1), (7, 2) }, loaded.PayrollCategory.ExemptPayrollCategories.Select(e => (e.PayrollCategoryId, (int)e.PayrollCategoryTypeEnum)));
        Assert.Equal((hours, null), (loaded.HourlyGroupPayrollCategory, loaded.WagesPayrollCategory));
        Assert.Equal(new[] { 9 }, loaded.SelectedEmployees);
    }

    [Fact]
    public void ExpensePayrollCategorySavesItsExemptionsAndLoadsItsBasis()
    {
        var file = TestCompanyFile.Open();
        var wages = file.Stored<IWagesPayrollCategory>();
        var service = file.Service<IExpensePayrollCategoryContainerService>();
        // No basis type is set, so the default type applies. On reload the basis Id is expected to
        // resolve to the stored wages category instance.
        var container = service.GetNewContainer();
        container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId = wages.Id;
        // One exemption pair, category 3 with type number 4. For an expense category it is
        // expected back under ExemptWagesPayrollCategories.
        container.ExemptList = new[] { Tuple.Create(3, 4) };

        Assert.True(service.ProcessContainer(container, out _));

        var loaded = service.GetContainerObjectById(container.PayrollCategory.Id);
        var exemption = Assert.Single(loaded.PayrollCategory.ExemptWagesPayrollCategories);
        Assert.Equal((3, 4), (exemption.PayrollCategoryId, (int)exemption.PayrollCategoryTypeEnum));
        Assert.Same(wages, loaded.WagesPayrollCategory);
    }

    [Fact]
    public void SuperannuationPayrollCategorySavesAnExpenseCategoryAndLoadsItsLimit()
    {
        var file = TestCompanyFile.Open();
        var group = file.Stored<IWagesGroupPayrollCategory>();
        var service = file.Service<ISuperannuationPayrollCategoryContainerService>();
        // The new container comes from the expense-specific factory with a null first argument.
        // Its limit is then pointed at a wages group by type and Id.
        var container = service.GetNewSuperannuationExpenseServiceContainerObject(null).ObjectContainer;
        container.SuperannuationPayrollCategory.LimitPayrollCategory.PayrollCategoryTypeEnum = SuperLimitPayrollCategoryType.SuperWagesGroupCategory;
        container.SuperannuationPayrollCategory.LimitPayrollCategory.PayrollCategoryId = group.Id;

        Assert.True(service.ProcessContainer(container, out _));

        var id = container.SuperannuationPayrollCategory.Id;
        // Reloading through the expense-specific getter must give an expense category with the
        // same Id and the limit group resolved. The after-tax and before-tax deduction categories
        // on the loaded container are expected to be new, unsaved records.
        var loaded = service.GetByIdSuperannuationExpenseServiceContainerObject(null, id).ObjectContainer;
        Assert.IsAssignableFrom<ISuperannuationExpensePayrollCategory>(loaded.SuperannuationPayrollCategory);
        Assert.Equal((id, group), (loaded.SuperannuationPayrollCategory.Id, loaded.WagesGroupPayrollCategory));
        Assert.True(loaded.SuperannuationDeductionAfterTaxPayrollCategory.IsNew && loaded.SuperannuationDeductionBeforeTaxPayrollCategory.IsNew);
    }

    [Fact]
    public void PayRunContainerStartsThePayRunInTheNewStack()
    {
        var file = TestCompanyFile.Open();
        // GenericEntity.Create builds the pay run parameters directly; only the payment date is
        // filled in.
        var start = new StartPayRunContainer { PayRunParameters = GenericEntity.Create<IPayRunParameters>() };
        start.PayRunParameters.PaymentDate = new DateTime(2025, 3, 14);

        // StartPayRun is called with a null first argument and the start container.
        var composite = file.Service<IPayRunContainerService>().StartPayRun(null, start);

        // Exactly one call is recorded for this file. Its arguments are the file, the same start
        // container and true, and its name is InvokeStartNewPayRunProcess.
        var call = Assert.Single(RunNewStack.CallsFor(file));
        Assert.Equal(new object[] { file, start, true }, call.Value);
        Assert.Equal("InvokeStartNewPayRunProcess", call.Key);
        // After that call, the returned container reports no active pay run, no validation
        // results, and an empty JSON object as its serialized ReferenceDataContainer entry.
        Assert.False(composite.ObjectContainer.HasActivePayrun);
        Assert.Empty(composite.ObjectContainer.ValidationResults);
        Assert.Equal("{}", composite.SerializedData["ReferenceDataContainer"]);
    }

    [Fact]
    public void PayRunTemplateContainerHasTheNewStackCreateTheEmployeeTemplates()
    {
        var file = TestCompanyFile.Open();
        var container = new PayRunTemplateReferenceDataContainer { PayRun = GenericEntity.Create<VALNEVIK.Huxley.API.DTO.IPayRun>() };

        file.Service<IPayRunTemplateContainerService>().CreateEmployeeTemplates(container);

        // The only recorded call must be InvokeCreateEmployeeTemplates, and its second argument
        // (index 1) must be the container passed in; the other arguments are not checked.
        Assert.Equal(("InvokeCreateEmployeeTemplates", container), (RunNewStack.CallsFor(file).Single().Key, RunNewStack.CallsFor(file).Single().Value[1]));
    }

    [Fact]
    public void ProcessEmployeePaymentsClosesThePayrollYearsBeforeTheOneItPaysInto()
    {
        var file = TestCompanyFile.Open();
        // The current payroll year is set through the settings service before the payment date is
        // chosen. That gap decides how many years the service closes first.
        file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear = 2024;
        var service = file.Service<IProcessEmployeePaymentsContainerService>();
        var container = service.GetNewContainer();
        container.PayRun = GenericEntity.Create<VALNEVIK.Huxley.API.DTO.IPayRun>();
        // For this current year and payment date, the test expects two InvokeDeletePayRunDocument
        // calls ahead of the call that runs the pay run.
        container.PayRun.PaymentDate = new DateTime(2025, 7, 15);
        container.PaymentFrequency = EmployeePaymentFrequency.Weekly;
        container.Username = "Alex";
        // IgnoreWarnings is not expected on the handed container. It is expected as the third
        // argument of the execute call.
        container.IgnoreWarnings = true;

        var result = service.ProcessEmployeePayments(container);

        var calls = RunNewStack.CallsFor(file);
        Assert.Equal(new[] { "InvokeDeletePayRunDocument", "InvokeDeletePayRunDocument", "InvokeExecutePayRunProcess" }, calls.Select(c => c.Key));
        // The third call hands over an ExecutePayRunContainer built from the request. It must
        // carry the same PayRun instance, the weekly frequency and the username, with true as the
        // call's third argument.
        var handed = Assert.IsType<ExecutePayRunContainer>(calls[2].Value[1]);
        Assert.Equal((container.PayRun, EmployeePaymentFrequency.Weekly, "Alex", (object)true), (handed.PayRun, handed.PaymentFrequency, handed.Username, calls[2].Value[2]));
        // No validation results are expected, because the pay run is only handed on here.
        Assert.Empty(result.ValidationResults);
    }

    [Fact]
    public void CloseAPayrollYearContainerShowsTheSettingsAndDropsThePendingPayRunFirst()
    {
        var file = TestCompanyFile.Open();
        var settings = file.Service<IPayrollSettingsService>().GetPayrollSettings();
        var service = file.Service<ICloseAPayrollYearContainerService>();

        // The container is read before the year is closed, so it shows the settings as loaded.
        var container = service.GetCompositeObject().ObjectContainer;
        // Closing a year must first ask for the pay run status and then delete the pay run
        // document, in that order, as the final assertion checks.
        service.CloseAPayrollYear(2026);

        Assert.Same(settings, container.PayrollSettings);
        // This file has no events or registers stored, so both flags are expected false.
        Assert.False(container.HasEvents || container.HasRegisters);
        Assert.Equal(new[] { "InvokeGetPayRunStatus", "InvokeDeletePayRunDocument" }, RunNewStack.CallsFor(file).Select(c => c.Key));
    }

    [Fact]
    public void SingleTouchPayrollContainerRecordsTheStpRegistration()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<ISingleTouchPayrollContainerService>();

        // The flag is written to the company preferences, where the next line reads it back
        // through ICompanyPreferencesService.
        service.UpdateIsStpRegisteredCompanyPropertyService(true);

        Assert.True(file.Service<ICompanyPreferencesService>().GetPreferences().IsStpRegistered);
        // A new container is expected to pass validation with no results.
        Assert.Empty(service.GetValidationResults(service.GetNewContainer()));
    }

    [Fact]
    public void ProcessPayrollPaysAnEmployeeTheTimesheetHoursNotYetPaid()
    {
        var file = TestCompanyFile.Open();
        ((IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences()).UseTimesheets = true;
        // Worked numbers: the first day has 8 hours with 3 already paid, leaving 5 to pay. The
        // activity slip on the next day adds 2. The third day's 4 hours are all paid, so that
        // entry is expected not to appear at all.
        var timesheet = Timesheet(file, 42, new DateTime(2025, 3, 3), null, 8m, 3m);
        var slip = Timesheet(file, 42, new DateTime(2025, 3, 4), 4, 2m);
        Timesheet(file, 42, new DateTime(2025, 3, 5), null, 4m, 4m);
        var service = file.Service<IProcessPayrollContainerService>();
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        filter.Options = ProcessPayrollEmployeeOptions.IndividualEmployee;
        filter.PaymentFrequency = EmployeePaymentFrequency.Weekly;
        // The filter picks a single weekly employee. The employee and the period are then set on
        // the container's pay run, covering a Monday to the following Sunday.
        var container = service.GetContainerObjectByFilter(null, filter).ObjectContainer;
        container.PayrollRun.EmployeeId = 42;
        container.PayrollRun.PayPeriodStart = new DateTime(2025, 3, 3);
        container.PayrollRun.PayPeriodEnd = new DateTime(2025, 3, 9);
        // One summary row covers that whole week for employee 42 and is ticked in the check list.
        // The hours paid are expected to come only from records dated inside the row's start and
        // end.
        var week = file.New<IPayrollTimesheetSummary>();
        (week.EmployeeId, week.Date, week.StartDate, week.EndDate) = (42, new DateTime(2025, 3, 3), new DateTime(2025, 3, 3), new DateTime(2025, 3, 9));
        container.PayrollTimesheetSummaryList = new[] { week };
        container.PayrollTimesheetCheckList = new Dictionary<IPayrollTimesheetSummary, bool> { { week, true } };
        // Saving pay run templates is what produces the AddEmployeeTemplates call inspected below.
        container.IsSavePayRunTemplates = true;

        // The out values are the processing results, the new pay run and a result whose
        // ValidationCodes is checked.
        Assert.True(service.ProcessContainer(container, out _, out var payRun, out var result));

        // Exactly one AddEmployeeTemplates call is expected. Its arguments are the pay run Id, the
        // list of employees paid and a boolean.
        var call = GenericService.CallsFor(file).Single(c => c.Key == "AddEmployeeTemplates");
        var paid = Assert.Single((List<EmployeePayRunData>)call.Value[1]);
        // The boolean is true in this single-employee run, while the multiple-employee test below
        // expects false.
        Assert.Equal(new object[] { payRun.Id, true }, new[] { call.Value[0], call.Value[2] });
        Assert.Equal(42, paid.EmployeeId);
        // Expected hourly lines in order: the entry's unpaid 5 hours under its timesheet Id, then
        // the slip's 2 hours under its activity slip Id. The fully paid day is absent.
        Assert.Equal(new[] { ((int?)timesheet.Id, (int?)null, 5m), (null, slip.Id, 2m) }, paid.HourlyPayData.Select(h => (h.TimeSheetId, h.ActivitySlipId, h.Hours)));
        // Processing also records the new pay run as the active one in the payroll settings, and
        // reports no validation codes.
        Assert.Equal((payRun.Id, ValidationCodes.None), (file.Service<IPayrollSettingsService>().GetPayrollSettings().ActivePayRunId, result.ValidationCodes));
        // The pay run keeps one line for employee 42, dated at the week start and ticked.
        var line = Assert.Single(payRun.Lines);
        Assert.Equal((42, new DateTime(2025, 3, 3), true), (line.EmployeeId, line.Date, line.IsChecked));
    }

    [Fact]
    public void ProcessPayrollPaysEachEmployeeOfThePayRunTheirOwnTimesheetHours()
    {
        var file = TestCompanyFile.Open();
        ((IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences()).UseTimesheets = true;
        var (ada, bob) = (file.Stored<IEmployee>(), file.Stored<IEmployee>());
        foreach (var employee in new[] { ada, bob })
        {
            // Both employees are paid weekly on an hourly basis, so the multiple-employee filter
            // below loads both.
            var details = file.Stored<IEmployeePayrollDetails>();
            (details.EmployeeId, details.PayFrequency, details.PayBasis) = (employee.Id, FrequencyOfPay.Weekly, EmployeePayBasis.Hourly);
        }
        // Worked numbers: ada's 8 hours less 3 paid gives 5. Bob has 7.5 unpaid hours plus a
        // 2-hour activity slip the next day.
        var adas = Timesheet(file, ada.Id, new DateTime(2025, 3, 3), null, 8m, 3m);
        var bobs = Timesheet(file, bob.Id, new DateTime(2025, 3, 3), null, 7.5m);
        var bobsSlip = Timesheet(file, bob.Id, new DateTime(2025, 3, 4), 4, 2m);
        var service = file.Service<IProcessPayrollContainerService>();
        // The filter asks for multiple employees over one week. The same filter is put back on the
        // container before processing.
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        (filter.Options, filter.PayPeriodStart, filter.PayPeriodEnd) = (ProcessPayrollEmployeeOptions.MultipleEmployees, new DateTime(2025, 3, 3), new DateTime(2025, 3, 9));
        var container = service.GetContainerObjectByFilter(null, filter).ObjectContainer;
        // Both employees with payroll details are loaded by the filter.
        Assert.Equal(2, container.AllEmployeePayrollDetails.Count);
        (container.ProcessPayrollFilter, container.IsSavePayRunTemplates) = (filter, true);
        (container.PayrollRun.PayPeriodStart, container.PayrollRun.PayPeriodEnd) = (new DateTime(2025, 3, 3), new DateTime(2025, 3, 9));
        // Every summary row the container built is ticked, so each employee's week is paid.
        container.PayrollTimesheetCheckList = container.PayrollTimesheetSummaryList.ToDictionary(week => week, week => true);

        Assert.True(service.ProcessContainer(container, out _, out var payRun, out var result));

        var call = GenericService.CallsFor(file).Single(c => c.Key == "AddEmployeeTemplates");
        // Keying the paid data by employee Id makes the per-employee assertions independent of the
        // order of the list.
        var paid = ((List<EmployeePayRunData>)call.Value[1]).ToDictionary(p => p.EmployeeId, p => p.HourlyPayData.Select(h => (h.TimeSheetId, h.ActivitySlipId, h.Hours)));
        // Here the boolean argument is false, unlike the single-employee run, which passes true.
        Assert.Equal(new object[] { payRun.Id, false }, new[] { call.Value[0], call.Value[2] });
        Assert.Equal(new[] { ((int?)adas.Id, (int?)null, 5m) }, paid[ada.Id]);
        Assert.Equal(new[] { ((int?)bobs.Id, (int?)null, 7.5m), (null, bobsSlip.Id, 2m) }, paid[bob.Id]);
        Assert.Equal(2, paid.Count);
        Assert.Equal(ValidationCodes.None, result.ValidationCodes);
        // The pay run lines are expected in the order the employees were stored: ada, then bob.
        Assert.Equal(new[] { ada.Id, bob.Id }, payRun.Lines.Select(line => line.EmployeeId));
    }

    [Fact]
    public void PayLiabilitiesPayTheTickedRowsAsLinesOfTheirKind()
    {
        var file = TestCompanyFile.Open();
        var first = file.Stored<IEmployeePaymentEvent>();
        var second = file.Stored<IEmployeePaymentEvent>();
        var service = file.Service<IPayLiabilitiesContainerService>();
        var container = service.GetNewContainer();
        // Three rows: a deduction row naming both payments, a before-tax superannuation row with
        // card 7 naming one payment, and a tax row naming no payments. Only the first two are
        // expected to become lines.
        container.RowList = new[]
        {
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Deduction, PayrollCategoryId = 11, ListOfEmployeePaymentsId = new List<int> { first.Id, second.Id } },
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Superannuation, SuperannuationType = SuperannuationType.BeforeTax, PayrollCategoryId = 12, CardId = 7, ListOfEmployeePaymentsId = new List<int> { first.Id } },
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Tax, PayrollCategoryId = 13 }
        };

        // The out Id is expected to be the Id the saved pay liability event received.
        Assert.True(service.ProcessContainer(container, out _, out var updatedId));

        Assert.Equal(container.PayLiabilityEvent.Id, updatedId);
        // Processing also resolves the first row's payment Ids into the stored payment objects, in
        // the same order.
        Assert.Equal(new[] { first, second }, container.RowList.First().ListOfEmployeePayments);
        // Assert.Collection fixes the count and the order of the lines. First comes a deduction
        // line for category 11, then a before-tax superannuation deduction line carrying category
        // 12 and card 7.
        Assert.Collection(container.PayLiabilityEvent.Lines,
            line => Assert.Equal(11, Assert.IsAssignableFrom<IPayLiabilityEventDeductionLine>(line).PayrollCategoryId),
            line => Assert.Equal((12, 7), (line.PayrollCategoryId, Assert.IsAssignableFrom<IPayLiabilityEventSuperannuationDeductionBeforeTaxLine>(line).CardId)));
    }

    [Fact]
    public void PayLiabilitiesListThePaysWithDeductionsTaxOrSuperannuationNotYetPaidAndAPayLiabilityThePaysItPaid()
    {
        var file = TestCompanyFile.Open();
        // The tuple stores a wages, a deduction and a tax category in that order, followed by a
        // superannuation expense category.
        var (wages, union, payg) = (file.Stored<IWagesPayrollCategory>(), file.Stored<IDeductionPayrollCategory>(), file.Stored<ITaxPayrollCategory>());
        var guarantee = file.Stored<ISuperannuationExpensePayrollCategory>();
        // Stores a pay with one line per category given, each line pointing at that category's Id.
        IEmployeePaymentEvent Pay(params IPayrollCategoryBase[] categories)
        {
            var pay = file.Stored<IEmployeePaymentEvent>();
            foreach (var category in categories)
            {
                var line = file.New<IEmployeePaymentEventLine>();
                line.PayrollCategoryId = category.Id;
                pay.Lines.Add(line);
            }
            return pay;
        }
        // first and second carry wages, a deduction and tax, third carries wages and tax, and
        // fourth carries only a superannuation expense.
        var (first, second, third, fourth) = (Pay(wages, union, payg), Pay(wages, union, payg), Pay(wages, payg), Pay(guarantee));
        // This pay carries wages alone and has no liability, so it is expected to be left out of
        // every summary list.
        Pay(wages);
        var service = file.Service<IPayLiabilitiesContainerService>();
        var container = service.GetNewContainer();
        // A new container lists the four pays with something owing, in storage order.
        Assert.Equal(new[] { first.Id, second.Id, third.Id, fourth.Id }, container.PayLiabilitySummaryList.Select(r => r.Id));
        // Pays the deduction for first and second, the tax for first only, and the superannuation
        // expense for fourth.
        container.RowList = new[]
        {
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Deduction, PayrollCategoryId = union.Id, ListOfEmployeePaymentsId = new List<int> { first.Id, second.Id } },
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Tax, PayrollCategoryId = payg.Id, ListOfEmployeePaymentsId = new List<int> { first.Id } },
            new PayLiabilitiesContainerRow { LiabilityType = PayLiabilityType.Superannuation, SuperannuationType = SuperannuationType.Expense, PayrollCategoryId = guarantee.Id, CardId = 7, ListOfEmployeePaymentsId = new List<int> { fourth.Id } }
        };
        Assert.True(service.ProcessContainer(container, out _, out var paidId));

        // Expected afterwards: first is gone because its deduction and tax are both paid. second
        // stays with its tax unpaid, third stays with its tax unpaid, and fourth is gone because
        // its superannuation is paid.
        Assert.Equal(new[] { second.Id, third.Id }, service.GetNewContainer().PayLiabilitySummaryList.Select(r => r.Id));
        // Loading the saved liability by its Id lists exactly the pays it covered: first, second
        // and fourth.
        Assert.Equal(new[] { first.Id, second.Id, fourth.Id }, service.GetContainerObjectById(paidId.Value).PayLiabilitySummaryList.Select(r => r.Id));
    }

    [Fact]
    public void PayEmployeeContainerLoadsThePaymentWithItsEmployeeAndPayRun()
    {
        var file = TestCompanyFile.Open();
        // Stored is given the card built by GetNewEmployee, so the employee is a stored card with
        // an Id.
        var employee = file.Stored<ICard>(file.Service<ICardService>().GetNewEmployee());
        var details = file.Stored<IEmployeePayrollDetails>();
        details.EmployeeId = employee.Id;
        // The balance record for account 7 is the one the container is expected to pick up,
        // matching the payment's AccountId.
        var balance = file.Stored<IAccountBalance>();
        balance.AccountId = 7;
        // The payment points at the employee card and at account 7, and carries the event
        // identifier checked below.
        var payment = file.Stored<IEmployeePaymentEvent>();
        (payment.CardId, payment.AccountId, payment.EventId) = (employee.Id, 7, "PAY0001");
        // A pay event links to the payment by Id and carries a new pay run Guid. Loading the
        // container is expected to copy that Guid onto the payment's PayRunId.
        var payEvent = file.Stored<IEmployeePayEvent>();
        (payEvent.EmployeePaymentEventId, payEvent.PayrunId) = (payment.Id, Guid.NewGuid());
        var service = file.Service<IPayEmployeeContainerService>();

        var container = service.GetCompositeObjectById(null, payment.Id).ObjectContainer;

        // The container must resolve the payment, the employee card, the employee's payroll
        // details and the account balance from the stored records.
        Assert.Equal((payment, employee, details, balance), (container.EmployeePaymentEvent, container.Employee, container.EmployeePayrollDetails, container.AccountBalance));
        Assert.Equal(payEvent.PayrunId, payment.PayRunId);
        // EventIdentifier comes from the payment's EventId, and the event type is the string
        // "EmployeePaymentEvent".
        Assert.Equal(("PAY0001", "EmployeePaymentEvent"), (container.EventIdentifier, container.CompanyFileEventType));
        Assert.True(service.ProcessContainer(container, out _));
    }

    [Fact]
    public void PayEmployeeTemplateContainerLoadsTheTemplateWithItsEmployeeAndPayRun()
    {
        var file = TestCompanyFile.Open();
        var employee = file.Stored<ICard>(file.Service<ICardService>().GetNewEmployee());
        // The wages expense account on the payroll details is expected to surface on the container
        // as WagesExpenseAccountId.
        var details = file.Stored<IEmployeePayrollDetails>();
        (details.EmployeeId, details.WagesExpenseAccountId) = (employee.Id, 61);
        // Worked number: NumberOfPayPeriods is expected to be 3, the standard pay period of 1 plus
        // the leave-in-advance period of 2. The payment date is taken from the pay run.
        var payRun = file.Stored<VALNEVIK.Huxley.API.Entities.IPayRun>();
        (payRun.PaymentDate, payRun.StandardPayPeriod, payRun.LeaveInAdvancePeriod) = (new DateTime(2025, 3, 14), 1m, 2m);
        // The template links the employee and the pay run by Id; the container is expected to
        // resolve both.
        var template = file.Stored<IEmployeePaymentTemplate>();
        (template.EmployeeId, template.PayRunId) = (employee.Id, payRun.Id);

        var container = file.Service<IPayEmployeeTemplateContainerService>().GetContainerObjectById(template.Id);

        Assert.Same(template, container.EmployeePaymentTemplate);
        Assert.Equal((61, new DateTime(2025, 3, 14), 3m), (container.WagesExpenseAccountId, container.PaymentDate, container.NumberOfPayPeriods));
        // The addresses are the employee card's own collection instance, not a copy.
        Assert.Same(employee.Addresses, container.Addresses);
        // The container also carries a new, unsaved payment event built for the template.
        Assert.True(container.EmployeePaymentEventForTemplate.IsNew);
    }

    [Fact]
    public void CardListContainerListsTheCards()
    {
        var file = TestCompanyFile.Open();
        var card = file.Stored<ICard>();
        var service = file.Service<ICardListContainerService>();

        var container = service.GetCompositeObject().ObjectContainer;

        // The single stored card is the only one listed.
        Assert.Equal(new[] { card.Id }, container.Cards.Select(c => c.Id));
        // GetCount is expected to return one entry per key asked for, each zero with this data.
        Assert.Equal(new Dictionary<string, int> { { "a", 0 }, { "b", 0 } }, service.GetCount(new List<string> { "a", "b" }));
    }

    [Fact]
    public void EsaPayrollContainerShowsAndSavesThePayrollSettings()
    {
        var file = TestCompanyFile.Open();
        var settings = file.Service<IPayrollSettingsService>().GetPayrollSettings();
        var account = file.Stored<IDefaultAccountSetting>();
        var card = file.Stored<ICard>();
        // One employee card and one customer card are stored. Only the employee is expected in
        // AllEmployeeLookups.
        card.Type = CardType.Employee;
        file.Stored<ICard>().Type = CardType.Customer;
        var service = file.Service<IESAPayrollContainerService>();

        var container = service.GetCompositeObject().ObjectContainer;
        // The year is changed on the container's settings object, not through the settings
        // service.
        container.PayrollSettings.CurrentYear = 2026;

        Assert.Equal(new[] { card.Id }, container.AllEmployeeLookups.Select(l => l.Id));
        Assert.True(container.HavePayrollSetting);
        Assert.Equal((settings, account), (container.PayrollSettings, container.DefaultAccountSetting.First()));
        // Processing is expected to succeed and write the changed year back, which the next line
        // reads again through the settings service.
        Assert.True(service.ProcessContainer(container, out _));
        Assert.Equal(2026, file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear);
        // Deleting the employee card is expected to succeed and remove the card from the card
        // service.
        Assert.True(service.DeleteEmployeeCard(card.Id));
        Assert.False(file.Service<ICardService>().ItemExists(card.Id));
    }

    [Fact]
    public void LoadPayrollContainerTakesTheCompanyDetailsFromThePaymentSummaryTemplate()
    {
        var file = TestCompanyFile.Open();
        // The template's company details supply the address fields of the container.
        var template = PaymentSummaryTemplate(file);
        (template.CompanyDetails.StreetAddress1, template.CompanyDetails.StreetAddress2, template.CompanyDetails.Postcode) = ("1 Main St", "Level 2", "3000");
        // The ABN is given with spaces. The container is expected to expose it with the spaces
        // removed, so "12 345 678 901" becomes "12345678901".
        template.ContactDetails.AbnOrWpn = "12 345 678 901";

        var container = file.Service<ILoadPayrollContainerService>().GetCompositeObject().ObjectContainer;

        Assert.Equal(("1 Main St", "Level 2", "3000", "12345678901"), (container.Address1, container.Address2, container.PostCode, container.Abn));
        // Loading this container makes exactly one recorded call, InvokeCheckPayrollLoadedProcess.
        Assert.Equal("InvokeCheckPayrollLoadedProcess", Assert.Single(RunNewStack.CallsFor(file)).Key);
    }

    [Fact]
    public void PaymentSummaryAssistantOpensThePayrollYearsSessionAndSavesItsSetup()
    {
        var file = TestCompanyFile.Open();
        file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear = 2025;
        var template = PaymentSummaryTemplate(file);
        var service = file.Service<IPaymentSummaryAssistantContainerService>();

        // A new container opens a payment summary session for the payroll year set above.
        var container = service.GetNewContainer();
        var session = container.PaymentSummarySession;
        // Saving takes the session, the template and true. Afterwards the session is expected to
        // be stored, no longer new, and returned as the same instance with new provider details
        // created.
        var saved = service.SavePaymentSetupCompanyDetailsData(session, template, true);

        // The container takes its payroll year from the settings, reports a first run, and uses
        // the template linked through the specification.
        Assert.Equal((2025, true, template), (container.PayrollYear, container.IsFirstRun, container.ElectronicReportingSpecificationDataTemplate));
        Assert.False(session.IsNew);
        Assert.Same(session, saved.PaymentSummarySession);
        Assert.NotNull(saved.NewProviderDetails);
    }

    [Fact]
    public void LinkSuperannuationCategoriesSavesTheTemplateAndReopensTheAssistant()
    {
        var file = TestCompanyFile.Open();
        file.Service<IPayrollSettingsService>().GetPayrollSettings().CurrentYear = 2025;
        var template = PaymentSummaryTemplate(file);
        var category = file.Stored<ISuperannuationPayrollCategory>();
        var service = file.Service<ILinkSuperannuationCategoriesContainerService>();

        var container = service.GetCompositeObject().ObjectContainer;
        // Saving the template returns an assistant container opened for the current payroll year
        // and holding the same template.
        var assistant = service.SaveElectronicReportingSpecDataTemplate(template);

        // The one stored superannuation category is the only one listed.
        Assert.Equal(new[] { category.Id }, container.SuperannuationPayrollCategories.Select(c => c.Id));
        Assert.Equal((2025, template), (assistant.PayrollYear, assistant.ElectronicReportingSpecificationDataTemplate));
        // Asking for 2 new field references yields a list of exactly 2.
        Assert.Equal(2, service.GetNewSuperannuationPaymentSummaryFieldPayrollCategoryRef(2).Count);
    }

    [Fact]
    public void StatePayrollTaxSavesEachStatesTaxableCategoriesAndTheActiveState()
    {
        var file = TestCompanyFile.Open();
        var victoria = file.Stored<IStatePayrollTax>();
        victoria.State = (AustralianState)1;
        var service = file.Service<IStatePayrollTaxContainerService>();
        var container = service.GetStatePayrollTaxContainer().ObjectContainer;
        // The container offers a new record for another state. It is given state number 2 and
        // later made the active record.
        var queensland = container.NewStatePayrollTax;
        queensland.State = (AustralianState)2;
        // Built directly with GenericEntity.Create. Its type, superannuation expense, is expected
        // to be copied to PayrollCategoryTypeEnum when saved.
        var wages = GenericEntity.Create<ITaxablePayrollCategory>();
        (wages.PayrollCategoryId, wages.PayrollCategoryType) = (9, PayrollCategoryType.SuperannuationExpense);
        container.StatePayrollTaxes = new[] { victoria, queensland };
        container.ActiveStatePayrollTax = queensland;
        // The dictionary is keyed by state number. Key 2 matches the second record's state and
        // there is no entry for state 1, so after saving the first record is expected to have no
        // taxable categories.
        container.StateSelectedPayrollCategories = new Dictionary<int, IEnumerable<ITaxablePayrollCategory>> { { 2, new[] { wages } } };

        Assert.True(service.ProcessContainer(container, out _));

        Assert.Empty(victoria.TaxablePayrollCategories);
        var taxed = Assert.Single(queensland.TaxablePayrollCategories);
        Assert.Equal((9, PayrollCategoryType.SuperannuationExpense), (taxed.PayrollCategoryId, taxed.PayrollCategoryTypeEnum));
        // The active record's Id is written to the payroll settings.
        Assert.Equal(queensland.Id, file.Service<IPayrollSettingsService>().GetPayrollSettings().ActiveStatePayrollTaxRecordId);
        // A fresh load of the container resolves that stored Id back to the same record instance.
        Assert.Same(queensland, service.GetStatePayrollTaxContainer().ObjectContainer.ActiveStatePayrollTax);
    }

    [Fact]
    public void NzEmployeePaymentEventsAreRecordedAndReturnedWithTheirAddOnIds()
    {
        // This test opens the file with a different product code and compliance region from the
        // default Open.
        var file = TestCompanyFile.Open(ProductCode.Sage50UK, ComplianceRegion.Sage50UK);
        var service = file.Service<INZEmployeePaymentEventContainerService>();
        var container = service.GetNewContainer();
        // Both events are built directly and given external Ids 71 and 72, which must come back
        // paired with the stored Ids.
        var (first, second) = (GenericEntity.Create<INZEmployeePaymentEvent>(), GenericEntity.Create<INZEmployeePaymentEvent>());
        (first.ExternalId, second.ExternalId) = (71, 72);
        container.NZEmployeePaymentsEvents = new[] { first, second };

        // ToList enumerates the result once here, before the stored entities are inspected.
        var results = service.InsertNZEmployeePaymentEvents(container).ToList();

        // Both events are expected to be stored, in the order given.
        Assert.Equal(new[] { first, second }, file.Entities(typeof(INZEmployeePaymentEvent)));
        // Each result pairs an event's ExternalId with its BusinessEventId, which must be the Id
        // the stored event received. The next line checks the two Ids differ.
        Assert.Equal(new[] { (71, first.Id), (72, second.Id) }, results.Select(r => (r.ExternalId, r.BusinessEventId)));
        Assert.NotEqual(first.Id, second.Id);
    }

    [Fact]
    public void ProcessEmployeePaymentsListsTheUnsentPayEvents()
    {
        var file = TestCompanyFile.Open();
        // Both pay events get a pay run Guid and nothing else. Both are expected in the unsent
        // list in storage order.
        var (first, second) = (file.Stored<IEmployeePayEvent>(), file.Stored<IEmployeePayEvent>());
        (first.PayrunId, second.PayrunId) = (Guid.NewGuid(), Guid.NewGuid());

        var unsent = file.Service<IProcessEmployeePaymentsContainerService>().GetUnsentPayEvents();

        Assert.Equal(new[] { first, second }, unsent);
    }

    [Fact]
    public void PayEmployeeReversalIsANewPaymentOfNegatedAllocationsAndLeavesTheStoredOne()
    {
        var file = TestCompanyFile.Open();
        var earlier = file.Stored<IEmployeePaymentEvent>();
        // The earlier payment's event Id is checked at the end to show that producing the reversal
        // leaves other stored payments unchanged.
        earlier.EventId = "PAY0005";
        var employee = file.Stored<ICard>(file.Service<ICardService>().GetNewEmployee());
        // The payment to reverse has a card, an event Id and a memo.
        var payment = file.Stored<IEmployeePaymentEvent>();
        (payment.CardId, payment.EventId, payment.Memo) = (employee.Id, "PAY0010", "Week 10");
        // Allocation slot 1 gets a fixed amount of 812.4.
        var bank = file.Service<ICardService>().GetNewEmployeePayAllocation();
        (bank.AllocationType, bank.AllocationAmount) = (AllocationType.FixedAmount, 812.4m);
        payment.EmployeePaymentEventAllocations[1] = bank;

        // The reversal is read from a container loaded by the payment's Id, with a null first
        // argument.
        var reversal = file.Service<IPayEmployeeContainerService>().GetReversalCompositeObjectById(null, payment.Id).ObjectContainer.EmployeePaymentEvent;

        Assert.NotSame(payment, reversal);
        // The reversal is a new unsaved event with Id 0 and no EventId. It keeps the card and the
        // memo.
        Assert.Equal((true, 0, employee.Id, (string)null, "Week 10"), (reversal.IsNew, reversal.Id, reversal.CardId, reversal.EventId, reversal.Memo));
        // Worked number: the fixed 812.4 becomes -812.4 in the same allocation slot of the
        // reversal, with the same allocation type.
        Assert.Equal((AllocationType.FixedAmount, -812.4m), (reversal.EmployeePaymentEventAllocations[1].AllocationType, reversal.EmployeePaymentEventAllocations[1].AllocationAmount));
        // The original payment, its allocation and the earlier payment keep their values, so the
        // negation is applied to the reversal's own allocation.
        Assert.Equal(("PAY0010", 812.4m, "PAY0005"), (payment.EventId, bank.AllocationAmount, earlier.EventId));
        // Still only the two stored payments, so loading a reversal does not store it.
        Assert.Equal(new[] { earlier, payment }, file.Entities(typeof(IEmployeePaymentEvent)));
    }

    [Fact]
    public void ProcessPayrollLeavesAMonthlyPaidEmployeeOutOfAWeeklyPayRun()
    {
        var file = TestCompanyFile.Open();
        var (weekly, monthly) = (file.Stored<IEmployee>(), file.Stored<IEmployee>());
        foreach (var (employee, frequency) in new[] { (weekly, FrequencyOfPay.Weekly), (monthly, FrequencyOfPay.Monthly) })
        {
            // One employee is paid weekly and one monthly. A weekly run is expected to pay only
            // the first.
            var details = file.Stored<IEmployeePayrollDetails>();
            (details.EmployeeId, details.PayFrequency) = (employee.Id, frequency);
        }
        var service = file.Service<IProcessPayrollContainerService>();
        // A multiple-employee filter for weekly pay, put back on the container before processing.
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        (filter.Options, filter.PaymentFrequency) = (ProcessPayrollEmployeeOptions.MultipleEmployees, EmployeePaymentFrequency.Weekly);
        var container = service.GetContainerObjectByFilter(null, filter).ObjectContainer;
        (container.ProcessPayrollFilter, container.IsSavePayRunTemplates) = (filter, true);

        Assert.True(service.ProcessContainer(container, out _, out var payRun, out var result));

        var call = GenericService.CallsFor(file).Single(c => c.Key == "AddEmployeeTemplates");
        // Only the weekly employee's data reaches AddEmployeeTemplates.
        Assert.Equal(new[] { weekly.Id }, ((List<EmployeePayRunData>)call.Value[1]).Select(p => p.EmployeeId));
        Assert.Equal((payRun.Id, ValidationCodes.None), (call.Value[0], result.ValidationCodes));
    }

    [Fact]
    public void ProcessPayrollOverAFortnightPaysEachTimesheetLineOnce()
    {
        var file = TestCompanyFile.Open();
        ((IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences()).UseTimesheets = true;
        // Employee 42 has one entry in each of three successive weeks, and only the first two fall
        // in the fortnight. Employee 43's entry falls inside the fortnight but belongs to someone
        // else.
        var first = Timesheet(file, 42, new DateTime(2025, 3, 4), null, 8m);
        var second = Timesheet(file, 42, new DateTime(2025, 3, 11), null, 7m);
        Timesheet(file, 42, new DateTime(2025, 3, 18), null, 6m);
        Timesheet(file, 43, new DateTime(2025, 3, 5), null, 5m);
        var service = file.Service<IProcessPayrollContainerService>();
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        filter.Options = ProcessPayrollEmployeeOptions.IndividualEmployee;
        // The pay period runs from a Monday over two weeks, ending on the second Sunday.
        var container = service.GetContainerObjectByFilter(null, filter).ObjectContainer;
        (container.PayrollRun.EmployeeId, container.PayrollRun.PayPeriodStart, container.PayrollRun.PayPeriodEnd) = (42, new DateTime(2025, 3, 3), new DateTime(2025, 3, 16));
        // Two summary rows are built, one per week, each running from its Monday to the following
        // Sunday, and both are ticked.
        var weeks = new[] { new DateTime(2025, 3, 3), new DateTime(2025, 3, 10) }.Select(monday =>
        {
            var week = file.New<IPayrollTimesheetSummary>();
            (week.EmployeeId, week.Date, week.StartDate, week.EndDate) = (42, monday, monday, monday.AddDays(6));
            return week;
        }).ToList();
        container.PayrollTimesheetSummaryList = weeks;
        container.PayrollTimesheetCheckList = weeks.ToDictionary(week => week, week => true);
        container.IsSavePayRunTemplates = true;

        Assert.True(service.ProcessContainer(container, out _, out _, out _));

        var paid = Assert.Single((List<EmployeePayRunData>)GenericService.CallsFor(file).Single(c => c.Key == "AddEmployeeTemplates").Value[1]);
        // Expected: 8 hours and 7 hours, each once, even though two weekly rows are ticked. The
        // third week's 6 hours and the other employee's 5 are left out.
        Assert.Equal(new[] { ((int?)first.Id, 8m), (second.Id, 7m) }, paid.HourlyPayData.Select(h => (h.TimeSheetId, h.Hours)));
    }

    [Fact]
    public void PayrollSettingsTellTheBenefitsServiceTheNewDefaultSuperannuationFund()
    {
        // The using declaration disposes the onboarding server when the test ends.
        using var flare = new FlareOnboardingServer();
        var file = TestCompanyFile.Open();
        // The configuration is pointed at an identity domain, a client and the onboarding server's
        // Url before the notice is sent.
        var settings = (ConfigurationSettings)file.Application.ConfigurationSettings;
        (settings.ValnevikIdDomain, settings.HuxleyServerValnevikIdClientId, settings.HuxleyServerValnevikIdClientSecret) = ("id.valnevik.test", "huxley-server", "secret");
        (settings.FlareOnboardingServiceResourceId, settings.FlareOnboardingServiceUrl) = ("flare-onboarding", flare.Url);
        var fund = file.Stored<ISuperannuationFund>();
        // The fund's SuperProductId is the value the server is expected to receive.
        fund.SuperProductId = "USI 123";
        var service = file.Service<IPayrollSettingsContainerService>();

        // When the existing and updated fund Ids are the same, nothing is expected to reach the
        // server.
        service.NotifySuperFundUpdate(new PayrollSettingsContainer { ExistingSuperFund = fund.Id, UpdatedSuperFund = fund.Id, UserToken = "user-token", UserId = "user-1" });
        Assert.Empty(flare.DefaultSuperFunds);
        // When there was no existing fund, the server is expected to receive one default fund
        // carrying the fund's SuperProductId.
        service.NotifySuperFundUpdate(new PayrollSettingsContainer { ExistingSuperFund = null, UpdatedSuperFund = fund.Id, UserToken = "user-token", UserId = "user-1" });

        Assert.Equal("USI 123", Assert.Single(flare.DefaultSuperFunds).Value);
    }

    [Fact]
    public void PaySuperannuationRegistersTheEmployeesThenSavesACopyOfThePayment()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPaySuperannuationContainerService>();
        var container = service.GetNewContainer();
        // The event is created through file.New and given only a memo.
        container.PaySuperannuationEvent = file.New<IPaySuperannuationEvent>();
        container.PaySuperannuationEvent.Memo = "June super";

        Assert.True(service.ProcessContainer(container, out var results, out var updatedId));

        var calls = RunNewStack.CallsFor(file);
        // Three recorded calls in this order: the super summary is loaded, the employee
        // registration is saved, then the superannuation event is saved.
        Assert.Equal(new[] { "InvokeLoadSuperSummary", "InvokeSaveEmployeeRegistration", "InvokeSaveSuperannuationEvent" }, calls.Select(c => c.Key));
        // The saved container is a different object from the one passed in, yet carries the same
        // memo, so the save receives a copy.
        var handed = Assert.IsType<PaySuperannuationContainer>(calls[2].Value[1]);
        Assert.NotSame(container, handed);
        Assert.Equal("June super", handed.PaySuperannuationEvent.Memo);
        // No updated Id is returned for this payment.
        Assert.Null(updatedId);
    }

    [Fact]
    public void TimesheetEntryInsertsUpdatesAndDeletesTheDaysOfEachRow()
    {
        var file = TestCompanyFile.Open();
        var monday = new DateTime(2025, 3, 3);
        // tuesdayEntry has 6 hours with none paid. wednesdayEntry has 5 hours with 2 paid.
        var tuesdayEntry = Entry(file, 6m, 0m);
        var wednesdayEntry = Entry(file, 5m, 2m);
        var activity = file.Stored<IActivity>();
        var service = file.Service<ITimesheetEntryContainerService>();
        // Loads the week from the Monday to the following Sunday for employee 42.
        var container = service.GetTimesheetContainer(null, 42, monday, monday.AddDays(6)).ObjectContainer;
        (container.SelectedEmployeeId, container.StartDate) = (42, monday);
        // Row one is a wages row for category 5. Day1 of 8 with no Id inserts an entry, Day2 of 0
        // with the Tuesday Id deletes that entry, and Day3 of 4 with the Wednesday Id updates it.
        // Row two is an activity row whose Day4 of 3 becomes an activity slip with notes.
        container.TimesheetRows = new[]
        {
            new TimesheetContainerRow { IsActivityNull = true, IsDirty = true, PayrollCategoryId = 5, Day1 = 8m, Day2 = 0m, Day2Id = tuesdayEntry.Id, Day3 = 4m, Day3Id = wednesdayEntry.Id },
            new TimesheetContainerRow { Activity = activity, IsDirty = true, Day4 = 3m, Notes = "Site visit" }
        };

        // The two out flags report whether hours were already paid and whether any were paid to
        // the employee.
        service.ProcessContainer(container, out bool isPaidToEmployee, out bool isHoursPaid);

        var entries = file.Entities(typeof(ITimesheetEntry)).Cast<ITimesheetEntry>().ToList();
        // The zero hours on Day2 removed the Tuesday entry.
        Assert.DoesNotContain(tuesdayEntry, entries);
        // The Wednesday entry is updated in place to 4 hours and takes the row's category.
        Assert.Equal((4m, (int?)5), (wednesdayEntry.Hours, wednesdayEntry.HourlyWagesPayrollCategoryId));
        var added = entries.Single(e => e != wednesdayEntry);
        // The inserted entry is dated at the start date for Day1, with 8 hours, employee 42 and
        // category 5.
        Assert.Equal((monday, 8m, 42, (int?)5), (added.Date, added.Hours, added.EmployeeId, added.HourlyWagesPayrollCategoryId));
        var slip = Assert.Single(file.Entities(typeof(IActivitySlip)).Cast<IActivitySlip>());
        // Day4 maps to the start date plus three days. The slip takes the hours as UnitCount, the
        // employee as provider card, and the row's notes.
        Assert.Equal((activity.Id, monday.AddDays(3), 3m, 42, "Site visit"), (slip.ActivityId, slip.Date, slip.UnitCount, slip.ProviderCardId, slip.Notes));
        // With this data isHoursPaid is true and isPaidToEmployee is false.
        Assert.True(isHoursPaid);
        Assert.False(isPaidToEmployee);
    }

    [Fact]
    public void PayRunValidationServiceHandsTheEntityToTheNewStack()
    {
        var file = TestCompanyFile.Open();
        var service = file.Service<IPayRunValidationService>();
        var fund = file.New<ISuperannuationFund>();

        // A new fund is expected to produce no results from property validation, aggregate
        // validation or the rule list.
        Assert.Empty(service.Validate(fund, "Description"));
        Assert.Empty(service.ValidateAggregate(fund, null));
        Assert.Empty(service.GetValidationRules(typeof(ISuperannuationFund)));
    }

    [Fact]
    public void ProcessPayrollPaysTheHoursEnteredOnTheTimesheetScreenOfItsWeekAndFrequency()
    {
        var file = TestCompanyFile.Open();
        // Timesheets are switched on with weeks starting on Monday.
        var preferences = (IIntCompanyPreferences)file.Service<ICompanyPreferencesService>().GetPreferences();
        (preferences.UseTimesheets, preferences.UseTimesheetsWeekStarts) = (true, DayOfWeek.Monday);
        var (weekly, monthly, monday) = (file.Stored<IEmployee>(), file.Stored<IEmployee>(), new DateTime(2025, 3, 3));
        foreach (var (employee, frequency) in new[] { (weekly, FrequencyOfPay.Weekly), (monthly, FrequencyOfPay.Monthly) })
        {
            var details = file.Stored<IEmployeePayrollDetails>();
            (details.EmployeeId, details.PayFrequency) = (employee.Id, frequency);
        }
        var timesheets = file.Service<ITimesheetEntryContainerService>();
        // Timesheets are saved through the timesheet screen: two weeks for the weekly employee and
        // one for the monthly one. Each row puts 7 hours on the first day and 6.5 on the second.
        foreach (var (employee, week) in new[] { (weekly.Id, monday), (weekly.Id, monday.AddDays(7)), (monthly.Id, monday) })
        {
            // Each sheet is loaded for its employee and week, then its employee and start date are
            // set again before the rows are saved.
            var sheet = timesheets.GetTimesheetContainer(null, employee, week, week.AddDays(6)).ObjectContainer;
            (sheet.SelectedEmployeeId, sheet.StartDate) = (employee, week);
            sheet.TimesheetRows = new[] { new TimesheetContainerRow { IsActivityNull = true, IsDirty = true, PayrollCategoryId = 5, Day1 = 7m, Day2 = 6.5m } };
            timesheets.ProcessContainer(sheet, out bool _, out bool _);
        }
        var service = file.Service<IProcessPayrollContainerService>();
        // The filter asks for weekly employees over the first week only.
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        (filter.Options, filter.PaymentFrequency, filter.PayPeriodStart, filter.PayPeriodEnd) = (ProcessPayrollEmployeeOptions.MultipleEmployees, EmployeePaymentFrequency.Weekly, monday, monday.AddDays(6));
        var container = service.GetContainerObjectByFilter(null, filter).ObjectContainer;
        // Exactly one summary row is expected: the weekly employee's first week. The second week
        // and the monthly employee are filtered out.
        var row = Assert.Single(container.PayrollTimesheetSummaryList);
        Assert.Equal((weekly.Id, monday, monday.AddDays(6)), (row.EmployeeId, row.StartDate, row.EndDate));
        (container.ProcessPayrollFilter, container.IsSavePayRunTemplates) = (filter, true);
        (container.PayrollRun.PayPeriodStart, container.PayrollRun.PayPeriodEnd) = (monday, monday.AddDays(6));
        // Only that row is ticked before processing.
        container.PayrollTimesheetCheckList = new Dictionary<IPayrollTimesheetSummary, bool> { { row, true } };

        Assert.True(service.ProcessContainer(container, out _, out _, out _));

        var paid = Assert.Single((List<EmployeePayRunData>)GenericService.CallsFor(file).Single(c => c.Key == "AddEmployeeTemplates").Value[1]);
        Assert.Equal(weekly.Id, paid.EmployeeId);
        // The paid hours are the two days entered on the screen, 7 and 6.5.
        Assert.Equal(new[] { 7m, 6.5m }, paid.HourlyPayData.Select(h => h.Hours));
    }

    [Fact]
    public void TimesheetEntryCopiesTheEmployeesEntriesAndSlipsOfTheWeekBefore()
    {
        var file = TestCompanyFile.Open();
        var (monday, activity) = (new DateTime(2025, 3, 10), file.Stored<IActivity>());
        // For employee 42, the entry seven days before the Monday and the slip the day before it
        // fall in the previous week.
        var entry = Timesheet(file, 42, monday.AddDays(-7), null, 7m);
        var slip = Timesheet(file, 42, monday.AddDays(-1), activity.Id, 2m);
        // This entry is on the Monday itself, so it belongs to the current week and must not be
        // copied. Employee 43's entry is someone else's.
        Timesheet(file, 42, monday, null, 5m);
        Timesheet(file, 43, monday.AddDays(-5), null, 6m);

        var previous = file.Service<ITimesheetEntryContainerService>().GetPreviousTimesheetSummary(42, monday);

        // Entries report a null Activity and slips their activity Id. Hour is the entry's hours or
        // the slip's units, and entries come before slips here.
        Assert.Equal(new[] { (entry.Id, (int?)null, (decimal?)7m), (slip.Id, activity.Id, 2m) }, previous.TimesheetList.Select(t => (t.Id, t.Activity, t.Hour)));
        // LineActivities holds the stored activity instance used by the copied slip.
        Assert.Same(activity, Assert.Single(previous.LineActivities));
    }

    [Fact]
    public void ProcessPayrollForCasualsLeavesOutAFullTimeEmployeeAndSaysSoWhenTheFiltersLeaveNone()
    {
        var file = TestCompanyFile.Open();
        var (casual, fullTime) = (file.Stored<IEmployee>(), file.Stored<IEmployee>());
        foreach (var (employee, status) in new[] { (casual, EmploymentStatus.Casual), (fullTime, EmploymentStatus.FullTime) })
        {
            // Both employees are paid weekly, one casual and one full time. Only the status filter
            // decides who is paid.
            var details = file.Stored<IEmployeePayrollDetails>();
            (details.EmployeeId, details.PayFrequency, details.Status) = (employee.Id, FrequencyOfPay.Weekly, status);
        }
        var service = file.Service<IProcessPayrollContainerService>();
        var filter = GenericEntity.Create<IProcessPayrollFilter>();
        (filter.Options, filter.PaymentFrequency) = (ProcessPayrollEmployeeOptions.MultipleEmployees, EmployeePaymentFrequency.Weekly);
        // The filter is put back on the container, and templates are saved so the
        // AddEmployeeTemplates call can be inspected.
        var container = service.GetContainerObjectByFilter(null, filter).ObjectContainer;
        (container.ProcessPayrollFilter, container.IsSavePayRunTemplates) = (filter, true);
        // Filter.Status holds the employment status plus one, as written here. Casual plus one
        // keeps only the casual employee.
        container.PayrollRun.Filter.Status = (int)EmploymentStatus.Casual + 1;

        Assert.True(service.ProcessContainer(container, out _, out _, out _));
        // A second run with PartTime plus one matches neither employee. Its result is expected to
        // carry the code telling the user to change the filters.
        container.PayrollRun.Filter.Status = (int)EmploymentStatus.PartTime + 1;
        Assert.True(service.ProcessContainer(container, out _, out _, out var result));

        // Single also confirms that only the first run produced an AddEmployeeTemplates call.
        var call = GenericService.CallsFor(file).Single(c => c.Key == "AddEmployeeTemplates");
        Assert.Equal(new[] { casual.Id }, ((List<EmployeePayRunData>)call.Value[1]).Select(p => p.EmployeeId));
        Assert.Equal(ValidationCodes.PAYROLL_CHANGE_FILTERS_TO_BE_ABLE_TO_SEE_EMPLOYEE_PAYMENT_SUMMARY, result.ValidationCodes);
    }

    /// <summary>
    /// Stores an entity of type T and sets its Description property by reflection, so one helper
    /// serves shipping methods, payment methods, comments and referral sources. GetProperty returns
    /// null when T has no public Description, and SetValue would then throw.
    /// </summary>
    internal static T Described<T>(CompanyFile file, string description) where T : class, IEntity
    {
        var summary = file.Stored<T>();
        typeof(T).GetProperty("Description").SetValue(summary, description);
        return summary;
    }

    /// <summary>An employee's timesheet entry of a day, or with an activity the activity slip that a timesheet row of it makes.</summary>
    private static IEntity Timesheet(CompanyFile file, int employeeId, DateTime date, int? activity, decimal hours, decimal hoursPaid = 0m)
    {
        // A non-null activity Id makes the record an activity slip, where hours become UnitCount
        // and hoursPaid is ignored. Otherwise a timesheet entry carries both hours and hours paid.
        if (activity != null)
        {
            var slip = file.Stored<IActivitySlip>();
            (slip.ProviderCardId, slip.Date, slip.ActivityId, slip.UnitCount) = (employeeId, date, activity.Value, hours);
            return slip;
        }
        var entry = file.Stored<ITimesheetEntry>();
        (entry.EmployeeId, entry.Date, entry.Hours, entry.HoursPaid) = (employeeId, date, hours, hoursPaid);
        return entry;
    }

    /// <summary>
    /// Stores a data template and a specification that points at it by Id, and returns the template
    /// for the caller to fill in.
    /// </summary>
    private static IElectronicReportingSpecificationDataTemplate PaymentSummaryTemplate(CompanyFile file)
    {
        var template = file.Stored<IElectronicReportingSpecificationDataTemplate>();
        file.Stored<IElectronicReportingSpecification>().ElectronicReportingSpecificationDataTemplateId = template.Id;
        return template;
    }

    /// <summary>
    /// Stores a timesheet entry with only its hours and hours paid set. Its employee and date keep
    /// their default values.
    /// </summary>
    internal static ITimesheetEntry Entry(CompanyFile file, decimal hours, decimal hoursPaid)
    {
        var entry = file.Stored<ITimesheetEntry>();
        (entry.Hours, entry.HoursPaid) = (hours, hoursPaid);
        return entry;
    }

    /// <summary>
    /// Stores a custom list of the given type and returns it, so tests can compare the instance
    /// that a container offers.
    /// </summary>
    internal static ICustomList CustomList(CompanyFile file, CustomListType type)
    {
        var list = file.Stored<ICustomList>();
        list.Type = type;
        return list;
    }
}
