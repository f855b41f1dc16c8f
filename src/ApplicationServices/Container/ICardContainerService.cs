/*
 * Loads, builds and saves the card-file container behind the customer, supplier, employee and
 * personal card screens. To load, it sets the card, its image, custom lists and fields, and then
 * data by card type: payment history and seven years of monthly card registers, overdue amounts
 * for suppliers and customers, jobs and price levels for customers, and payroll details, settings
 * and pay history registers for employees. A save runs in a fixed order. The card goes first and
 * stops everything on any result, then card registers, employee payroll details, the image, an
 * optional pay-history reset and the pay-history registers, each step adding its validation
 * results. The save order matters because later steps read the saved card's Id and the saved
 * payroll details' Id from the container. The card type chosen for a load and the id of the last
 * saved card are kept in fields on the instance between calls.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Configuration;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Models;
using VALNEVIK.Huxley.API.Models.PricingSetup;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Entities.PayrollAU;
using VALNEVIK.Huxley.BusinessLayer.Extensions;
using VALNEVIK.Huxley.BusinessLayer.Utilities;
using VALNEVIK.Huxley.BusinessLayer.Utilities.AuditHistory;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Payroll;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.API.ApplicationServices.CloudQueue;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Extensions;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Context;
using VALNEVIK.Huxley.VersionIndependent.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Base for card container services. Subclasses supply LoadData. The save pipeline reaches the
    /// steps here through the base class's ProcessContainer and PerformProcessing.
    /// </summary>
    public abstract class CardContainerServiceBase : ObjectContainerBusinessServiceBase<CardContainer, ICardContainer>, ICardContainerService
    {
        #region Private Fields

        /// <summary>
        /// Passed to the card service in SaveCard, so audit entries from a card save are held here
        /// until NotifyAuditableChanges sends them.
        /// </summary>
        private VALNEVIK.Huxley.API.AuditHistory.ICachedAuditHistoryNotifier _auditHistoryNotifier;
        /// <summary>
        /// Set by the public load methods just before they build a composite. SetupCompositeObject
        /// reads it to tell LoadData which card type to load.
        /// </summary>
        private CardType _currentCardType;
        /// <summary>
        /// Written only by SaveCard once it reaches the update step, and read by the
        /// ProcessContainer overloads that return a card id.
        /// </summary>
        private int _savedCardId;
        /// <summary>
        /// Lazily created by the PayHistoryCategoryRegisterService property; read it through that
        /// property, not directly.
        /// </summary>
        private IIntEmployeePayrollCategoryRegistersService _payHistoryCategoryRegisterService;
        /// <summary>
        /// Lazily created by the AttachmentService property.
        /// </summary>
        private IAttachmentService _attachmentService;
        #endregion //Private Fields

        #region Constructor

        /// <summary>
        /// Filled in by each subclass to load type-specific data into the composite.
        /// SetupCompositeObject calls it last, after accounting properties and company are set.
        /// </summary>
        internal abstract void LoadData(CompositeObjectBase<CardContainer> composite, CardType type);
        /// <summary>
        /// Builds its own audit notifier, backed by an audit notification queue service created for
        /// the same company file.
        /// </summary>
        public CardContainerServiceBase(VALNEVIK.Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
            _auditHistoryNotifier = new CachedAuditHistoryNotifier(CompanyFile, CompanyFile.Application.CreateService<IAuditNotificationQueueService>(CompanyFile));
        }

        /// <summary>
        /// Uses the audit notifier supplied by the caller, so audit notifications can be gathered
        /// or sent elsewhere.
        /// </summary>
        public CardContainerServiceBase(VALNEVIK.Huxley.API.Core.ICompanyFile cf, VALNEVIK.Huxley.API.AuditHistory.ICachedAuditHistoryNotifier auditHistoryNotifier)
            : base(cf)
        {
            _auditHistoryNotifier = auditHistoryNotifier;
        }

        #endregion // Constructor

        #region Protected Methods

        /// <summary>
        /// LoadData runs last, so the type-specific loader can rely on the accounting properties
        /// and company the earlier calls put on the composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<CardContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetAccountingProperties(composite);
            SetCompany(composite);
            LoadData(composite, _currentCardType);
        }
        /// <summary>
        /// Setup the Overdue and OverdueForeign properties
        /// </summary>
        private void GetCardOverdue(CardContainer container, int id)
        {
            // The balance due is taken as of the application's client time, or DateTime's default
            // value when no client time is set. Item1 is the local-currency amount and Item2 the
            // foreign-currency amount.
            var overdue = GetPresentationCardFileService().GetCardBalanceDue(id, Application.ClientTime.GetValueOrDefault());
            container.Overdue = overdue.Item1;
            container.OverdueForeign = overdue.Item2;
        }

        /// <summary>
        /// Personal cards get only custom lists and fields. Every other type also gets payment
        /// history and card registers, plus the extra data for its own type. The id is 0 for a new
        /// container.
        /// </summary>
        private void SetupContainerObject(CardContainer container, int id)
        {
            container.CustomLists = GetCustomListService().GetAllCustomLists();
            container.CustomFields = GetCustomFieldService().GetAllCustomFields();
            
            if (container.Card.Type != CardType.Personal)
            {
                var presentationCardFileService = GetPresentationCardFileService();
                container.CardPaymentHistory = presentationCardFileService.GetCardPaymentHistory(id);

                // The registers are anchored on the start of the financial year from accounting
                // properties; see ConstructCardRegisters for the window.
                var fyStart = GetAccountingPropertiesService().GetAccountingProperties().StartOfFinancialYear;
                container.CardRegisters = ConstructCardRegisters(fyStart, id).ToList();
                if (container.Card.Type == CardType.Supplier)
                {
                    container.CurrentlyPastDue = presentationCardFileService.GetSupplierCurrentlyPastDue(id);
                    GetCardOverdue(container, id);
                }
                else if (container.Card.Type == CardType.Customer)
                {
                    container.CardJobs = GetPresentationService().GetCardJobs(id);
                    container.PriceLevels = GetPriceLevelService().GetAllItems();
                    GetCardOverdue(container, id);
                }
                else if (container.Card.Type == CardType.Employee)
                {
                    container.PayrollSettings = this.CreateService<IPayrollSettingsService>().GetPayrollSettings();

                    // A stored employee may have no payroll details yet. In that case a fresh
                    // unsaved item is used, so the calls below still have an object to read Id
                    // from.
                    container.EmployeePayrollDetails = this.CreateService<IEmployeePayrollDetailsService>().GetEmployeePayrollDetailsByEmployee(id) ?? this.CreateService<IEmployeePayrollDetailsService>().GetNewItem();
                    
                    var presentationPayrollService = this.CreateService<IPresentationPayrollService>();
                    container.CurrentPayrollYearEntitlementsWithAccrualsSummary = presentationPayrollService.GetCurrentPayrollYearEntitlementsWithAccrualsSummary(container.EmployeePayrollDetails.Id);

                    // Needs PayrollSettings first, because the current payroll year from those
                    // settings picks which registers are loaded.
                    container.EmployeePayrollCategoryRegisters = GetEmployeePayrollCategoryRegisters(container.EmployeePayrollDetails, container.PayrollSettings);
                    
                    // Only a new employee is seeded with three pay-allocation slots. Slots already
                    // present are kept, and existing employees are left as they are.
                    if (id.IsNew())
                    {
                        if (!((IEmployee)container.Card).PayAllocations.ContainsKey((int)EmployeePayAllocationType.Type1))
                        {
                            var payAllocation = GetCardService().GetNewEmployeePayAllocation();
                            // Only the first slot is seeded, with 100 and type Amount. The other
                            // two slots keep the service's defaults.
                            payAllocation.AllocationAmount = 100;
                            payAllocation.AllocationType = AllocationType.Amount;
                            ((IEmployee)container.Card).PayAllocations.Add((int)EmployeePayAllocationType.Type1, payAllocation);
                        }
                        if (!((IEmployee)container.Card).PayAllocations.ContainsKey((int)EmployeePayAllocationType.Type2))
                        {
                            ((IEmployee)container.Card).PayAllocations.Add((int)EmployeePayAllocationType.Type2, GetCardService().GetNewEmployeePayAllocation());
                        }
                        if (!((IEmployee)container.Card).PayAllocations.ContainsKey((int)EmployeePayAllocationType.Type3))
                        {
                            ((IEmployee)container.Card).PayAllocations.Add((int)EmployeePayAllocationType.Type3, GetCardService().GetNewEmployeePayAllocation());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored pay-history registers for the current payroll year, plus a register
        /// for each standard pay line that has none. Without payroll settings it returns an empty
        /// list.
        /// </summary>
        private IList<IEmployeePayrollCategoryRegisters> GetEmployeePayrollCategoryRegisters(IEmployeePayrollDetails employeePayrollDetails, IPayrollSettings payrollSettings)
        {
            var categoryRegisters = new List<IEmployeePayrollCategoryRegisters>();

            if (payrollSettings != null)
            {
                // Each entry is later matched by PayrollCategoryId alone. SingleOrDefault below
                // expects at most one register per category id in this list.
                categoryRegisters = PayHistoryCategoryRegisterService.GetRegistersByEmployeePayrollDetailsAndYear(employeePayrollDetails.Id, payrollSettings.CurrentYear).ToList();

                // it is possible in the db not to have pay history lines for all standard pay lines so managing that case here:
                foreach (var item in employeePayrollDetails.StandardPay)
                {
                    PayrollCategoryType payrollCategoryType;
                    int stdPayrollCategoryId;
                    // Lines of a kind not listed in GetPayrollCategoryTypeAndId come back with id
                    // -1 and the enum's default type.
                    GetPayrollCategoryTypeAndId(item, out payrollCategoryType, out stdPayrollCategoryId);
                    
                    if (categoryRegisters.SingleOrDefault(a => a.PayrollCategoryId == stdPayrollCategoryId) == null)
                    {
                        var nkey = new EmployeePayrollCategoryRegistersKey(payrollSettings.CurrentYear, employeePayrollDetails.Id, stdPayrollCategoryId, payrollCategoryType);
                        // The key built from year, details id, category id and type gives a
                        // register even when none is stored. That register is added to the list
                        // but not saved here.
                        var reg = PayHistoryCategoryRegisterService.GetItemByKey(nkey);
                        if (item is IEmployeePayrollDetailsLine)
                        {
                            // Only salary and hourly wage lines get a WageType. Every other
                            // register built here gets null.
                            reg.WageType = (int)WageType.Wages;
                        }
                        else if (item is IEmployeePayrollDetailsHourlyWagesLine)
                        {
                            reg.WageType = (int)WageType.HourlyWages;
                        }
                        else
                        {
                            reg.WageType = null;
                        }
                        categoryRegisters.Add(reg);
                    }
                }

            }
            return categoryRegisters;
        }

        /// <summary>
        /// The first matching branch wins, so an item that implements more than one of these
        /// interfaces takes the type of the earlier branch. User-defined lines map to the same
        /// category type as their standard line. Example: a user-defined deduction line gives
        /// Deduction and its DeductionPayrollCategoryId.
        /// </summary>
        private void GetPayrollCategoryTypeAndId(IEmployeePayrollDetailsLineBase item, out PayrollCategoryType type, out int id)
        {
            type = default(PayrollCategoryType);
            // These values are kept when no branch matches: the enum's default type and id -1.
            id = -1;
            if (item is IEmployeePayrollDetailsLine)
            {
                type = PayrollCategoryType.Wage;
                id = ((IEmployeePayrollDetailsLine)item).SalaryWagesPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsHourlyWagesLine)
            {
                type = PayrollCategoryType.Wage;
                id = ((IEmployeePayrollDetailsHourlyWagesLine)item).HourlyWagesPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsTaxLine)
            {
                type = PayrollCategoryType.Tax;
                id = ((IEmployeePayrollDetailsTaxLine)item).TaxPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsDeductionLine)
            {
                type = PayrollCategoryType.Deduction;
                id = ((IEmployeePayrollDetailsDeductionLine)item).DeductionPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsEntitlementLine)
            {
                type = PayrollCategoryType.Entitlement;
                id = ((IEmployeePayrollDetailsEntitlementLine)item).EntitlementPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsExpenseLine)
            {
                type = PayrollCategoryType.Expense;
                id = ((IEmployeePayrollDetailsExpenseLine)item).ExpensePayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsUserDefinedDeductionLine)
            {
                type = PayrollCategoryType.Deduction;
                id = ((IEmployeePayrollDetailsUserDefinedDeductionLine)item).DeductionPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsUserDefinedEntitlementLine)
            {
                type = PayrollCategoryType.Entitlement;
                id = ((IEmployeePayrollDetailsUserDefinedEntitlementLine)item).EntitlementPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsSuperannuationExpenseLine)
            {
                type = PayrollCategoryType.SuperannuationExpense;
                id = ((IEmployeePayrollDetailsSuperannuationExpenseLine)item).SuperannuationExpensePayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine)
            {
                type = PayrollCategoryType.SuperannuationExpense;
                id = ((IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine)item).SuperannuationExpensePayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine)
            {
                type = PayrollCategoryType.SuperannuationDeductionBeforeTax;
                id = ((IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine)item).SuperannuationDeductionBeforeTaxPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine)
            {
                type = PayrollCategoryType.SuperannuationDeductionBeforeTax;
                id = ((IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine)item).SuperannuationDeductionBeforeTaxPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine)
            {
                type = PayrollCategoryType.SuperannuationDeductionAfterTax;
                id = ((IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine)item).SuperannuationDeductionAfterTaxPayrollCategoryId;
            }
            else if (item is IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine)
            {
                type = PayrollCategoryType.SuperannuationDeductionAfterTax;
                id = ((IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine)item).SuperannuationDeductionAfterTaxPayrollCategoryId;
            }
        }

        /// <summary>
        /// When no card exists for the id, the method returns with only the base setup done, and no
        /// image, lists or type-specific data are loaded.
        /// </summary>
        protected override void SetupContainerObjectById(CardContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var service = GetCardService();
            container.Card = service.GetItemById(id);

            if (container.Card == null)
                return;

            var image = service.GetCardImage(id);
            if (image == null)
            {
                // A card with no stored image gets a new image object for the same id. The
                // container therefore always carries an image, which SaveCardImage later validates
                // and saves.
                image = service.GetNewCardImage(id);
            }
            container.CardImage = image;

            SetupContainerObject(container, id);
        }

        /// <summary>
        /// Builds one key per calendar month across seven years, from five years before the
        /// financial-year start up to the day before two years after it. Example: with a year
        /// starting on the first of month M in year Y, keys run from M of Y-5 to the month before M
        /// in Y+2, which is 84 keys.
        /// </summary>
        private IEnumerable<ICardRegister> ConstructCardRegisters(DateTime startOfFinancialYear, int cardId)
        {
            //Get all card registers for the last five years (12 months of each  year) and 
            //the next two years (based on financial year dates).

            DateTime fiveYearBalanceStartDate = startOfFinancialYear.AddYears(-5);
            // Add seven to the balance start date as s3750 requires 7 years of records to be available
            DateTime fiveYearBalanceEndDate = fiveYearBalanceStartDate.AddYears(7).AddDays(-1);

            // The first part of the loop test always holds, because the date starts at the window
            // start and only moves forward. The loop is bounded by the end date.
            DateTime currentDate = fiveYearBalanceStartDate;
            List<CardRegisterKey> key = new List<CardRegisterKey>();
            while (currentDate.CompareTo(fiveYearBalanceStartDate) >= 0 && currentDate.CompareTo(fiveYearBalanceEndDate) <= 0)
            {
                var cRKey = new CardRegisterKey(cardId, currentDate.Year, (MonthsOfYear)currentDate.Month);
                key.Add(cRKey);
                currentDate = currentDate.AddMonths(1);
            }
            // The register service is called only when at least one key was built; otherwise an
            // empty sequence is returned.
            if (key.Count > 0)
                return this.CreateService<ICardRegisterService>().GetItems(key.AsEnumerable());

            return Enumerable.Empty<ICardRegister>();
        }

        /// <summary>
        /// The type must be stored before the composite is built, because SetupCompositeObject
        /// passes the stored value to LoadData.
        /// </summary>
        public ICompositeObject<ICardContainer> GetContainerObjectByType(IEnumerable<IObjectSetVersion> objectSetVersions, CardType cardType, int id)
        {
            _currentCardType = cardType;
            return GetCompositeObjectById(objectSetVersions, id);
        }

        public IEmployeePayrollDetails GetEmployeePayrollDetails(int id)
        {
            // May return null when the employee has no payroll details. SetupContainerObject
            // handles that case by using a new item instead.
            return this.CreateService<IEmployeePayrollDetailsService>().GetEmployeePayrollDetailsByEmployee(id);
        }

        /// <summary>
        /// Returns null when no composite is built. When the composite's container isn't a
        /// CardContainer, the composite comes back without a card set up.
        /// </summary>
        public ICompositeObject<ICardContainer> GetCompositeObjectNewContainerByType(IEnumerable<IObjectSetVersion> objectSetVersions, CardType cardType)
        {
            _currentCardType = cardType;
            var composite = GetCompositeObject(objectSetVersions);

            if (composite == null)
                return null;

            var container = composite.ObjectContainer as CardContainer;

            if (container == null)
                return composite;

            // CardType has to be set before SetupContainerObjectNewContainer, which picks the kind
            // of new card from it.
            container.CardType = cardType;

            SetupContainerObjectNewContainer(container);

            return composite;
        }

        #endregion //Protected Methods

        #region Public Methods

        /// <summary>
        /// Creates a new, unsaved card of the container's type. Customer is also the fallback for
        /// any type not listed. The rest of the setup uses id 0.
        /// </summary>
        public override void SetupContainerObjectNewContainer(CardContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            var service = GetCardService();

            switch (container.CardType)
            {
                case CardType.Supplier:
                    container.Card = service.GetNewSupplier();
                    break;
                case CardType.Employee:
                    container.Card = service.GetNewEmployee();
                    break;
                case CardType.Personal:
                    container.Card = service.GetNewPersonal();
                    break;
                default:
                    container.Card = service.GetNewCustomer();
                    break;
            }


            ((VALNEVIK.Huxley.Services.API.Entities.ISAPICard)container.Card).UseSuppliedUid = true;

            SetupContainerObject(container, 0);
        }

        /// <summary>
        /// The base ProcessContainer runs PerformProcessing, whose SaveCard stores _savedCardId.
        /// The id is read afterwards, so it is the one from the most recent save that reached the
        /// update step on this instance.
        /// </summary>
        public bool ProcessContainer(ICardContainer container, out IEnumerable<IValidationResult> results, out int cardId)
        {
            var returnValue = base.ProcessContainer(container, out results);
            cardId = _savedCardId;
            return returnValue;
        }

        public void ProcessContainer(ICardContainer container, out int cardId)
        {
            ProcessContainer(container);
            cardId = _savedCardId;
        }

        /// <summary>
        /// In a client process the save works on a clone. The steps below replace Card and
        /// EmployeePayrollDetails with saved objects, and this keeps those changes off the caller's
        /// container.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            if (!ApplicationContext.IsClientProcess)
            {
                return this.ProcessCardContainer(session, context, container, ignoreWarnings);
            }
            else
            {
                var clonedContainer = ObjectCloner.CloneObject(container) as CardContainer;
                return this.ProcessCardContainer(session, context, clonedContainer, ignoreWarnings);
            }
        }

        /// <summary>
        /// Order matters. The card is saved and submitted first, because the later steps read
        /// container.Card.Id. Payroll details are saved before the pay-history registers, which are
        /// linked to their Id.
        /// </summary>
        private IEnumerable<IValidationResult> ProcessCardContainer(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            List<IValidationResult> results = new List<IValidationResult>();
            results.AddRange(SaveCard(session, context, container, ignoreWarnings));

            // Any result from SaveCard stops the save, warning or error, including results from
            // its update step. The later steps don't stop each other; their results are gathered
            // together.
            if (results.Count > 0)
                // no point in continuing if we've failed this far.
                return results;

            results.AddRange(SaveCardRegisters(session, context, container, ignoreWarnings));
            results.AddRange(SaveEmployeeDetails(session, context, container, ignoreWarnings));
            results.AddRange(SaveCardImage(session, context, container, ignoreWarnings));
            if (container.ShouldResetPayHistory)
            {
                // The registers are recalculated before SaveEmployeePayrollCategoryRegistersList
                // so that the recalculated monthly values are the ones saved.
                ResetAllPayrollCategoryRegisters(session, container);
            }
            results.AddRange(SaveEmployeePayrollCategoryRegistersList(session, context, container, ignoreWarnings));

            // Runs only when the container asks for it, and passes just the current card's id.
            if (container.Card != null && container.SetAllTransactionAsTaxablePaymentsReporting)
                SetAllTransactionAsTaxablePaymentsReporting(session, new[] { container.Card.Id });

            return results;
        }

        /// <summary>
        /// Sends the audit entries cached by the notifier that SaveCard handed to the card service.
        /// </summary>
        protected override void NotifyAuditableChanges()
        {
            _auditHistoryNotifier.SendCachedAuditHistoryNotification();
        }

        private void SetAllTransactionAsTaxablePaymentsReporting(IDataContext session, int[] supplierIds)
        {
            GetCardService().SetAllTransactionAsTaxablePaymentsReporting(session, supplierIds);
        }

        /// <summary>
        /// Copies the calculated Adjustment and Activity for months 0 to 11 from the service's
        /// calculated pay history onto matching registers in the container. Nothing happens when
        /// payroll details or the register list are missing, or when no history is calculated.
        /// </summary>
        protected void ResetAllPayrollCategoryRegisters(IDataContext session, ICardContainer container)
        {
            if (container?.EmployeePayrollDetails == null || container.EmployeePayrollCategoryRegistersList == null)
            {
                return;
            }

            var payHistoryLines = this.CreateService<IEmployeePayrollDetailsService>().GetCalculatedPayHistory(container.EmployeePayrollDetails.EmployeeId, 0);

            if (payHistoryLines == null || !payHistoryLines.Any())
            {
                return;
            }

            foreach (EmployeePayrollCategoryRegisters calculatedRegister in payHistoryLines)
            {
                // Registers are matched on RecordID. Any key that isn't the concrete
                // EmployeePayrollCategoryRegisters type makes the as-cast give null, and that
                // register is skipped.
                var containerRegister = container.EmployeePayrollCategoryRegistersList.FirstOrDefault(x => (x.Key as EmployeePayrollCategoryRegisters)?.RecordID == calculatedRegister.RecordID);
                var register = containerRegister.Key as EmployeePayrollCategoryRegisters;
                if (register != null)
                {
                    for (var monthIndex = 0; monthIndex < 12; monthIndex++)
                    {
                        var month = register.EmployeePayrollCategoryRegister.FirstOrDefault(r => r.Month == monthIndex);
                        var monthCalculated = calculatedRegister.EmployeePayrollCategoryRegister.FirstOrDefault(r => r.Month == monthIndex);
                        // A month is copied only when both sides have an entry for it, so months
                        // missing on either side keep their current values.
                        if (month != null && monthCalculated != null)
                        {
                            month.Adjustment = monthCalculated.Adjustment;
                            month.Activity = monthCalculated.Activity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves each register in the container's register-to-delta list. It needs
        /// SaveEmployeeDetails to have run first, because new registers are linked to
        /// container.EmployeePayrollDetails.Id.
        /// </summary>
        protected IEnumerable<IValidationResult> SaveEmployeePayrollCategoryRegistersList(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            var results = new List<IValidationResult>();
            var employeePayrollDetails = container.EmployeePayrollDetails;
            if (employeePayrollDetails != null && container.EmployeePayrollCategoryRegistersList != null)
            {
                foreach (var registerAndDelta in container.EmployeePayrollCategoryRegistersList)
                {
                    IEmployeePayrollCategoryRegisters register = registerAndDelta.Key;
                    // A register that is new and has a zero delta has nothing to store, so it
                    // isn't created.
                    if (register.IsNew && registerAndDelta.Value == decimal.Zero)
                        continue;

                    IEmployeePayrollCategoryRegisters objectOfService = register;
                    // A register whose payroll-details id is still new is rebuilt by the service
                    // and linked to the current payroll details. Otherwise the register itself is
                    // sent to the update.
                    if (objectOfService.EmployeePayrollDetailsId.IsNew())
                    {
                        objectOfService = PayHistoryCategoryRegisterService.GetNewItem(objectOfService, employeePayrollDetails.Id);
                    }

                    IEmployeePayrollCategoryRegisters savedSPObject;
                    var resultarray = this.UpdateServiceObject<IIntEmployeePayrollCategoryRegistersService, IEmployeePayrollCategoryRegisters>(objectOfService, out savedSPObject, null);

                    results.AddRange(resultarray);
                }
            }
           
            return results;
        }

        /// <summary>
        /// Creates the service on first use and then reuses it for the life of this instance.
        /// </summary>
        public IIntEmployeePayrollCategoryRegistersService PayHistoryCategoryRegisterService
        {
            get 
            {
                if (_payHistoryCategoryRegisterService == null)
                {
                    _payHistoryCategoryRegisterService = this.CreateService<IIntEmployeePayrollCategoryRegistersService>();
                }

                return _payHistoryCategoryRegisterService;
            }
        }

        /// <summary>
        /// Validates and saves the card, then puts the saved object back on the container. A null
        /// card gives no results and leaves _savedCardId unchanged.
        /// </summary>
        protected IEnumerable<IValidationResult> SaveCard(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            var card = container.Card;
            if (card == null)
                return Enumerable.Empty<IValidationResult>();

            // Basic check for validation warnings and errors - further card specific validation happens in the card validator
            var results = ValidateObject(container.Card, session, context);

            // return if there are any errors encountered
            if (results.Any(x => x.Severity == Severity.Error))
                return results;

            // return if there are any warnings and warnings not allowed
            if (!ignoreWarnings)
            {
                // Warnings block the save unless the caller passed ignoreWarnings. In that case
                // the flow continues, and the results returned come from the update step.
                if (results.Any(x => x.Severity == Severity.Warning))
                    return results;
            }

            ICard savedSPObject;

            // This card service gets the cached audit notifier, so audit entries for the card are
            // held until NotifyAuditableChanges.
            var service = CompanyFile.Application.CreateService<ISAPICardService>(CompanyFile, _auditHistoryNotifier);
            results = UpdateServiceObject(card, out savedSPObject, service);

            // Later save steps read the Id from this saved object. _savedCardId becomes 0 when the
            // update returns no object.
            container.Card = savedSPObject;
            _savedCardId = savedSPObject != null ? savedSPObject.Id : 0;
            // Changes are submitted straight away, so the card is stored before registers, payroll
            // details and the image are saved against its id.
            session.SubmitChanges();

            return results;
        }

        /// <summary>
        /// Either removes the container's image or validates and saves it. Validation exceptions
        /// from the service come back as results instead of propagating.
        /// </summary>
        private IEnumerable<IValidationResult> SaveCardImage(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            var image = container.CardImage;

            if (image == null)
                return Enumerable.Empty<IValidationResult>(); ;

            try
            {
                var service = GetCardService();

                // The remove path skips validation and, on success, returns no results.
                if (container.RemoveCardImage)
                {
                    service.RemoveCardImage(image);
                }
                else
                {

                    // Basic check for validation warnings and errors - further card specific validation happens in the card validator
                    var results = ValidateObject(container.CardImage, session, context);

                    // return if there are any errors encountered
                    if (results.Any(x => x.Severity == Severity.Error))
                        return results;

                    // return if there are any warnings and warnings not allowed
                    if (!ignoreWarnings)
                    {
                        if (results.Any(x => x.Severity == Severity.Warning))
                            return results;
                    }

                    service.SetCardImage(image);
                    return results;
                }
            }
            catch (HuxleyValidationException vex)
            {
                return vex.ValidationResults;
            }
            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Skipped when there are no payroll details, or when payroll isn't enabled and the wages
        /// expense account is still unset. The accruals are recomputed, and the employee id and
        /// standard pay list are set, before the details are saved.
        /// </summary>
        private IEnumerable<IValidationResult> SaveEmployeeDetails(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            var employeeDetails = container.EmployeePayrollDetails;

            if (employeeDetails == null || (!HasPayrollEnabled() && employeeDetails.WagesExpenseAccountId.IsNew()))
                return Enumerable.Empty<IValidationResult>();

            // The payroll year comes from the container's settings first, then from stored
            // settings, then from today's date.
            int payrollYear = container?.PayrollSettings?.CurrentYear 
                              ?? this.CreateService<IPayrollSettingsService>().GetPayrollSettings()?.CurrentYear 
                              ?? DateUtility.GetPayrollYear(DateTime.Now);

            // ToList matters here. When there are no summaries, the compute method returns the
            // same EntitlementAccruals collection, and without a copy the Clear below would empty
            // it before AddRange.
            var entitlementAccruals = ComputeEntitlementAccrualFromOpeningBalanceAndAdjustCarryOver(container.CurrentPayrollYearEntitlementsWithAccrualsSummary, container.EmployeePayrollDetails.EntitlementAccruals, payrollYear).ToList();
            employeeDetails.EntitlementAccruals.Clear();
            employeeDetails.EntitlementAccruals.AddRange(entitlementAccruals);

        // Links the details to the card saved earlier in this run. container.Card is the saved
        // object at this point.
        if (container.Card != null)
                employeeDetails.EmployeeId = container.Card.Id;

            // Basic check for validation warnings and errors - further employee specific validation happens in the employee validator
            var results = ValidateObject(container.EmployeePayrollDetails, session, context);

            // return if there are any errors encountered
            if (results.Any(x => x.Severity == Severity.Error))
                return results;

            // return if there are any warnings and warnings not allowed
            if (!ignoreWarnings)
            {
                if (results.Any(x => x.Severity == Severity.Warning))
                    return results;
            }

            //To maintain old behavoiur
            //the standard pay list should not be updated/refreshed in this way while saving details,
            //instead it should be done when and possibly only when the standard pay list changes.
            //Note: This needs significant changes to be done in order to make the behaviour more intuitive 
            //and as well to fix the issue of overwriting already set default properties in the standard pay list part of the ui.
            SetStandardPayList(employeeDetails);
            
            IEmployeePayrollDetails savedSPObject;

            // The saved details replace the container's copy, so the register step that follows
            // reads the saved Id.
            results = UpdateServiceObject<ISAPIEmployeePayrollDetailsService, IEmployeePayrollDetails>(employeeDetails, out savedSPObject, null);
            container.EmployeePayrollDetails = savedSPObject;

            return results;

        }

        /// <summary>
        /// Two product codes never have payroll. For any other product, payroll counts as enabled
        /// only when payroll settings exist.
        /// </summary>
        private bool HasPayrollEnabled()
        {
            if (CompanyFile.ProductProfile.ProductCode == VALNEVIK.Huxley.API.Configuration.ProductCode.Essentials || CompanyFile.ProductProfile.ProductCode == VALNEVIK.Huxley.API.Configuration.ProductCode.Plus)
            {
                return false;
            }

            return HasPayrollSettings();
        }

        private bool HasPayrollSettings()
        {
            return ((VALNEVIK.Huxley.Services.API.PayrollAU.Services.ISAPIPayrollSettingsService)CompanyFile.Application.CreateService<IPayrollSettingsService>(CompanyFile)).GetPayrollSettings() != null;
        }





        /// <summary>
        /// Sets each summary's entitlement carry-over so that the earliest relevant payroll year's
        /// carry-over equals the summary's BalanceAdjustment. Every later year up to the current
        /// one moves by the same amount, and missing years are filled in. Summaries that turn off
        /// end-of-year carry-over are left alone. With no summaries, the input comes back
        /// unchanged.
        /// </summary>
        public IEnumerable<IEmployeePayrollDetailsEntitlementAccrual> ComputeEntitlementAccrualFromOpeningBalanceAndAdjustCarryOver(IEnumerable<IEntitlementsPayrollCategorySummary> summaries, IEnumerable<IEmployeePayrollDetailsEntitlementAccrual> entitlementAccruals, int currentPayrollYear)
        {
            if (summaries == null || !summaries.Any())
                return entitlementAccruals;

            List<IEmployeePayrollDetailsEntitlementAccrual> returnValues;

            // The list holds the same accrual objects as the input, so the += below also changes
            // the caller's objects.
            returnValues = entitlementAccruals.ToList();

            // The earliest year is the oldest accrual year before the current one. FirstOrDefault
            // gives 0 when there is none, and that 0 is turned into the previous year.
            var earliestPayrollYear = entitlementAccruals.Where(x => x.PayrollYear < currentPayrollYear).OrderBy(x => x.PayrollYear).Select(x => x.PayrollYear).FirstOrDefault();
            earliestPayrollYear = earliestPayrollYear == 0 ? currentPayrollYear - 1 : earliestPayrollYear;

            foreach (var summary in summaries)
            {
                //If the user does not want this amount to carry over may be because each period for each year is altered afterwards its ok 
                //and we dont want this to override what the user wants (Bug #19666)
                if (summary.EndYearCarryOverEntitlement.HasValue && !summary.EndYearCarryOverEntitlement.Value)
                    continue;

                // Exactly one accrual per category and year is expected here, as SingleOrDefault
                // requires.
                var correspondingEntitlementAccrual = entitlementAccruals.SingleOrDefault(ea => ea.PayrollYear == earliestPayrollYear && ea.EntitlementPayrollCategoryId == summary.Id);
                decimal deltaOpeningBalance = 0;

                if (correspondingEntitlementAccrual == null)
                {
                    // The EmployeePayrollDetailsEntitlementAccrual corresponding to the earliest relevant payroll year doesn't exist
                    // so we must create one along with all the other needed EmployeePayrollDetailsEntitlementAccrual records
                    // for all the other payroll years between earliestPayrollYear and currentPayrollYear.


                    // Firstly we need to find all EmployeePayrollDetailsEntitlementAccrual records for this entitlement category
                    var masterVisibleContainerSummaries = entitlementAccruals.Where(x => summary.Id == x.EntitlementPayrollCategoryId);

                    // The category has accruals, but none for the earliest year. An earliest-year
                    // record with zero carry-over is added, and missing later years get the last
                    // known carry-over. The delta is the full BalanceAdjustment.
                    if (masterVisibleContainerSummaries.Any())
                    {
                        // It is possible that there may be some EmployeePayrollDetailsEntitlementAccrual records for the other payroll years,
                        // and they must be made subject to the user's latest changes and included in the entitlementAccruals parameter that 
                        // this method eventually returns.
                        // Get the right CarryOver entry for the summary that we are dealing with
                        deltaOpeningBalance = summary.BalanceAdjustment;

                        // The earliest one is the opening balance, so let that become the CarryOver of the year after
                        decimal previousCarryOver = decimal.Zero;
                        correspondingEntitlementAccrual = new EmployeePayrollDetailsEntitlementAccrual
                        {
                            EntitlementPayrollCategoryId = summary.Id,
                            PayrollYear = earliestPayrollYear,
                            CarryOver = previousCarryOver
                        };
                        returnValues.Add(correspondingEntitlementAccrual);

                        // Years that already exist keep their own CarryOver and pass it on to gap
                        // years after them. Records created here are in returnValues, so the final
                        // shift reaches them too.
                        for (var yearToAdd = earliestPayrollYear + 1; yearToAdd <= currentPayrollYear; ++yearToAdd)
                        {
                            var theAccrual = masterVisibleContainerSummaries.FirstOrDefault(x => x.PayrollYear == yearToAdd );
                            if (theAccrual != null)
                            {
                                previousCarryOver = theAccrual.CarryOver;
                            }
                            else
                            {
                                var entitlementAccrual = new EmployeePayrollDetailsEntitlementAccrual()
                                {
                                    EntitlementPayrollCategoryId = summary.Id,
                                    PayrollYear = yearToAdd,
                                    CarryOver = previousCarryOver
                                };

                                returnValues.Add(entitlementAccrual);
                            }
                        }

                    }
                    else
                    {
                        // The category has no accruals at all. This object only marks the earliest
                        // year for the final shift and is not added to the result. The loop below
                        // adds zero records from the earliest year to the current year. Example:
                        // earliest Y-1, current Y, BalanceAdjustment 10, giving two records that
                        // each end at 10.
                        correspondingEntitlementAccrual = new EmployeePayrollDetailsEntitlementAccrual
                        {
                            EntitlementPayrollCategoryId = summary.Id,
                            PayrollYear = earliestPayrollYear,
                            CarryOver = decimal.Zero
                        };

                        // The earliest one is the opening balance, so let that become the CarryOver of the year after
                        deltaOpeningBalance = summary.BalanceAdjustment;

                        for (int yearToAdd = earliestPayrollYear; yearToAdd <= currentPayrollYear; ++yearToAdd)
                        {
                            var entitlementAccrual = new EmployeePayrollDetailsEntitlementAccrual()
                            {
                                EntitlementPayrollCategoryId = summary.Id,
                                PayrollYear = yearToAdd,
                                CarryOver = decimal.Zero
                            };

                            returnValues.Add(entitlementAccrual);
                        }
                    }
                }
                else
                {
                    // Gaps after the earliest year are filled with the carry-over of the nearest
                    // year before them. The delta then brings the earliest year to exactly
                    // BalanceAdjustment. Example: earliest carry 5, next year 8, adjustment 12, so
                    // the delta is 7 and the years become 12 and 15.
                    var previousCarryOver = correspondingEntitlementAccrual.CarryOver;
                    // If there are any missing entitlement accrual records for a year that we are to display we need to fill those in first
                    // (It is possible that there will be some missing accrual records for years between earliestPayrollYear and currentPayrollYear)
                    for (int yearToAdd = earliestPayrollYear + 1; yearToAdd <= currentPayrollYear; ++yearToAdd)
                    {
                        var theAccrual = returnValues.FirstOrDefault(x => x.PayrollYear == yearToAdd && x.EntitlementPayrollCategoryId == summary.Id);

                        if (theAccrual != null)
                        {
                            previousCarryOver = theAccrual.CarryOver;
                        }
                        else
                        {
                            var entitlementAccrual = new EmployeePayrollDetailsEntitlementAccrual()
                            {
                                EntitlementPayrollCategoryId = summary.Id,
                                PayrollYear = yearToAdd,
                                CarryOver = previousCarryOver
                            };

                            returnValues.Add(entitlementAccrual);
                        }
                    }
                    deltaOpeningBalance = summary.BalanceAdjustment - correspondingEntitlementAccrual.CarryOver;
                }



                // The delta is added to this category's records from the earliest year onward, so
                // every year moves by the same amount.
                returnValues.Where(ea => ea.EntitlementPayrollCategoryId == summary.Id && ea.PayrollYear >= correspondingEntitlementAccrual.PayrollYear).ForEach(x => x.CarryOver += deltaOpeningBalance);
            }

            return returnValues;
        }


        /// <summary>
        /// Merges new client lines with the stored standard pay lines that share their category id
        /// and line type. User-defined entitlement lines keep the stored line with new Amount and
        /// Hours. Other user-defined lines keep the stored line with the new Amount. All other
        /// matching new lines are dropped. New or null items are left alone.
        /// </summary>
        protected void SetStandardPayList(IEmployeePayrollDetails item)
        {

            /*Function Contract
                 * 1.) This function is only called Only in Payroll (1.) With v1 payroll standard pay should be completely replaced/set
                 * with report data so that any extra lines like summary lines and pay history only lines etc are removed
                 *              (2.) Applied only on new lines
                 *              For rest of the lines v2 savecontainer code sets the updated line in the right place in the list already
                 * 2.) Not tested against the anyother checkers that is sample data loader and v1 browser checker.
                 */
            if (item == null || item.IsNew)
                return;

            // The stored details are reloaded so that new lines can be compared with the saved
            // standard pay.
            var extendedData = this.CreateService<IEmployeePayrollDetailsService>().GetItemById(item.Id);
            //Only the vlaues in extendedData.StandardPay that are not new gets resent from the client, send using the objectCollector
            Dictionary<int, IEmployeePayrollDetailsLineBase> alreadyExtendedValues = new Dictionary<int, IEmployeePayrollDetailsLineBase>();
            // Lines are found by a property named PayrollCategoryId through reflection, and lines
            // without one are ignored. Each stored id must be distinct, because Dictionary.Add
            // rejects duplicates.
            foreach (var stdLine in extendedData.StandardPay)
            {
                var propInfo = stdLine.GetType().GetProperty("PayrollCategoryId");
                if (propInfo != null)
                {
                    alreadyExtendedValues.Add(Convert.ToInt32(propInfo.GetValue(stdLine, null)), stdLine);
                }
            }

            //(1.)Remove already extended values only required where the user has added a new line in the client
            var stillNewLines = item.StandardPay.Where(l => l.IsNew).ToList();
            List<int> indexToRemove = new List<int>();
            foreach (var line in stillNewLines)
            {
                var propInfo = line.GetType().GetProperty("PayrollCategoryId");
                if (propInfo != null)
                {
                    var id = Convert.ToInt32(propInfo.GetValue(line, null));
                    // Line types must match exactly as well, so a new line of another type with
                    // the same category id is kept as it is.
                    if (alreadyExtendedValues.ContainsKey(id) && alreadyExtendedValues[id].GetType() == line.GetType())
                    {
                        if (line is IEmployeePayrollDetailsUserDefinedEntitlementLine)
                        {
                            // The stored line takes the new Amount and Hours and then replaces the
                            // client's line in the same position.
                            var newValueLine = (EmployeePayrollDetailsUserDefinedEntitlementLine)item.StandardPay[item.StandardPay.IndexOf(line)];
                            var cachedValueLine = (EmployeePayrollDetailsUserDefinedEntitlementLine)alreadyExtendedValues[id];
                            cachedValueLine.Amount = newValueLine.Amount;
                            cachedValueLine.Hours = newValueLine.Hours;
                            item.StandardPay[item.StandardPay.IndexOf(line)] = cachedValueLine;
                        }
                        else if (line is IEmployeePayrollDetailsUserDefinedDeductionLine || line is IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine ||
                            line is IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine || line is IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine)

                        {
                            //ISupports amount
                            var newValueLine = (EmployeePayrollDetailsLineBase)item.StandardPay[item.StandardPay.IndexOf(line)];
                            var cachedValueLine = (EmployeePayrollDetailsLineBase)alreadyExtendedValues[id];
                            cachedValueLine.Amount = newValueLine.Amount;

                            item.StandardPay[item.StandardPay.IndexOf(line)] = cachedValueLine;
                        }
                        else
                        {
                            // Only the index is recorded here; lines are removed after the loop so
                            // that the IndexOf lookups stay valid.
                            indexToRemove.Add(item.StandardPay.IndexOf(line));
                        }
                    }

                }
            }

            // Removing from the highest index down keeps the other recorded indexes correct.
            // Example: for indexes 1 and 3, removing 3 first leaves index 1 pointing at the same
            // line.
            indexToRemove.Sort();
            indexToRemove.Reverse();
            foreach (var index in indexToRemove)
            {
                item.StandardPay.RemoveAt(index);
            }
        }

        /// <summary>
        /// Saves the container's card registers. A null or empty list gives no results. New
        /// registers are given the saved card's id before validation, so it needs SaveCard to have
        /// run first.
        /// </summary>
        private IEnumerable<IValidationResult> SaveCardRegisters(IDataContext session, IValidationContext context, ICardContainer container, bool ignoreWarnings)
        {
            var cardRegisters = container.CardRegisters;
            if (cardRegisters == null)
                return Enumerable.Empty<IValidationResult>();

            if (!cardRegisters.Any())
                return Enumerable.Empty<IValidationResult>();

            ISAPICardRegisterService service = GetCardRegisterService();
            var newRegisters = cardRegisters.Where(l => l.IsNew);
            service.SetCardOnNewItems(container.Card.Id, newRegisters);

            // Basic check for validation warnings and errors - further card specific validation happens in the card validator
            var results = ValidateList(cardRegisters, session, context);

            // return if there are any errors encountered
            if (results.Any(x => x.Severity == Severity.Error))
                return results;

            // return if there are any warnings and warnings not allowed
            if (!ignoreWarnings)
            {
                if (results.Any(x => x.Severity == Severity.Warning))
                    return results;
            }

            // Runs only when validation passed, or when the only results are warnings and the
            // caller passed ignoreWarnings.
            return UpdateServiceObjects(cardRegisters, service);
        }

        /// <summary>
        /// Passes the lookup through to the attachment service and returns its count for each
        /// relationship id.
        /// </summary>
        public Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds)
        {
            return this.AttachmentService.GetCount(relationshipKey, relationshipIds);
        }

        /// <summary>
        /// Creates the service on first use and reuses it afterwards.
        /// </summary>
        private IAttachmentService AttachmentService => _attachmentService ?? (_attachmentService = this.CreateService<IAttachmentService>());

        #endregion //Public Methods

        #region Pivate Methods
        /// <summary>
        /// These helpers ask for a new service on every call; none of them is cached.
        /// </summary>
        private ISAPICardService GetCardService()
        {
            return this.CreateService<ISAPICardService>();
        }

        private ISAPICardRegisterService GetCardRegisterService()
        {
            return this.CreateService<ISAPICardRegisterService>();
        }

        private IPresentationCardFileService GetPresentationCardFileService()
        {
            return this.CreateService<IPresentationCardFileService>();
        }

        private ICustomListService GetCustomListService()
        {
            return this.CreateService<ICustomListService>();
        }

        private ICustomFieldService GetCustomFieldService()
        {
            return this.CreateService<ICustomFieldService>();
        }

        private IPresentationService GetPresentationService()
        {
            return this.CreateService<IPresentationService>();
        }

        private IPriceLevelService GetPriceLevelService()
        {
            return this.CreateService<IPriceLevelService>();
        }

        private IAccountingPropertiesService GetAccountingPropertiesService()
        {
            return this.CreateService<IAccountingPropertiesService>();
        }

        #endregion //Private/Protected Methods
    }
}
