/*
 * Loads, prepares and saves a pay liability event with its supporting data. The by-id, new and
 * reversal paths each fill the container's event (and, on the first two, its summary list), then
 * call SetupContainer, which adds validation rules, the editable flag, and the card and account
 * balance read from the event. Saving goes through ProcessContainer into PerformProcessing: it
 * resolves employee payment ids per row, rebuilds the event's lines from the rows, validates, and
 * only then updates and submits the session. Sub-services are created on first use and cached in
 * fields for the life of the instance, and the saved event's id is handed back through a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Contact;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Data.Extensions;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Presentation.API;

using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPayLiabilitiesContainerService), ProductCode.Container, ComplianceRegion.Container)]
    [EndpointContract(typeof(IPayLiabilitiesContainerService))]
    public class PayLiabilitiesContainerService : ObjectContainerBusinessServiceBase<PayLiabilitiesContainer, IPayLiabilitiesContainer>, IPayLiabilitiesContainerService
    {
        /// <summary>
        /// Id of the event saved by PerformProcessing; the three-argument ProcessContainer clears
        /// it before processing and reads it afterwards.
        /// </summary>
        private int? _updatedPayLiabilitiesId;
        /// <summary>
        /// Service fields stay null until their getter below first runs, then hold that one
        /// instance.
        /// </summary>
        private ISAPIPayLiabilityEventService _payLiabilityEventService;
        private IPresentationPayrollService _presentationPayrollService;
        private ISAPIEmployeePaymentEventService _employeePaymentEventService;
        private ISAPICardService _cardService;
        private ISAPIAccountService _accountService;
        private ISAPIAccountBalanceService _accountBalanceService;

        public PayLiabilitiesContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Base setup runs first, then default accounts; after that the lookup sets (payroll
        /// category, account group, payroll calendar, tax status code) and reference sets (tax
        /// table, card) are registered on the composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PayLiabilitiesContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetDefaultAccounts(composite);
            SetLookupValues(composite, SetType.PayrollCategory);
            SetReferenceValues(composite, SetType.TaxTable);
            SetReferenceValues(composite, SetType.Card);
            SetLookupValues(composite, SetType.AccountGroup);
            SetLookupValues(composite, SetType.PayrollCalendar);
            SetLookupValues(composite, SetType.TaxStatusCode);
        }

        protected override void SetupContainerObjectById(PayLiabilitiesContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            // The same id selects both the event and its liability summary; SetupContainer must
            // come after both because it reads the event just loaded.
            container.PayLiabilityEvent = GetPayLiabilityEventService().GetItemById(id);
            container.PayLiabilitySummaryList = GetPrentationPayrollService().GetPayLiabilitySummary(id).ToList();
            SetupContainer(container);
        }

        /// <summary>
        /// Fills both out values for one account id without reading or changing any container.
        /// </summary>
        public void SetupAccountPropertiesById(int accountId, out IAccountBalance accountBalance, out string nextEventId)
        {
            accountBalance = GetAccountBalanceService().GetItemByAccountId(accountId);
            nextEventId = GetPayLiabilityEventService().GetNextEventId(accountId);
        }

        public override void SetupContainerObjectNewContainer(PayLiabilitiesContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            var sapiService = GetPayLiabilityEventService();
            container.PayLiabilityEvent = sapiService.GetNewItem();
            // A new container's summary is requested without an event id, unlike the by-id path.
            container.PayLiabilitySummaryList = GetPrentationPayrollService().GetPayLiabilitySummary().ToList();
            SetupContainer(container);
        }

        /// <summary>
        /// Returns null when no composite is found for the id or its container is not a
        /// PayLiabilitiesContainer; otherwise the same composite is returned with its event
        /// replaced by a reversal.
        /// </summary>
        public ICompositeObject<IPayLiabilitiesContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObjectById(objectSetVersions, id);

            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as PayLiabilitiesContainer;
            if (container == null)
            {
                return null;
            }

            var sapiService = GetPayLiabilityEventService();
            // GetReversal needs the event already loaded by GetCompositeObjectById, and
            // SetupContainer runs last so the card, balance and editable flag reflect the reversal
            // rather than the original event.
            container.PayLiabilityEvent = sapiService.GetReversal(container.PayLiabilityEvent);
            container.NextEventId = sapiService.GetNextReversalEventId();
            SetupContainer(container);

            return composite;
        }

        /// <summary>
        /// Validation rules are refreshed on every call, and a container with no event counts as
        /// financially editable. Card and balance are fetched only when their ids are present and
        /// nonzero; otherwise CardEntity and AccountBalance keep whatever values they already had.
        /// </summary>
        protected void SetupContainer(PayLiabilitiesContainer container)
        {
            container.EventValidationRule = GetPayLiabilityEventService().GetValidationRules(typeof(IPayLiabilityEvent)).ToList();
            container.IsFinanciallyEditable = container.PayLiabilityEvent == null || GetPayLiabilityEventService().IsFinanciallyEditable(container.PayLiabilityEvent);

            if (container.PayLiabilityEvent != null)
            {
                if (container.PayLiabilityEvent.CardId.HasValue)
                {
                    if (container.PayLiabilityEvent.CardId.Value != 0)
                    {
                        container.CardEntity = GetCardService().GetItemById(container.PayLiabilityEvent.CardId.Value);
                    }
                }
            }

            if (container.PayLiabilityEvent != null)
            {
                if (container.PayLiabilityEvent.AccountId.HasValue)
                {
                    if (container.PayLiabilityEvent.AccountId.Value != 0)
                    {
                        container.AccountBalance = GetAccountBalanceService().GetItemByAccountId(container.PayLiabilityEvent.AccountId.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Each getter returns the cached service or creates one with CreateService and stores it,
        /// so repeated calls on one instance share a single service object.
        /// </summary>
        private ISAPIPayLiabilityEventService GetPayLiabilityEventService()
        {
            return _payLiabilityEventService ?? (_payLiabilityEventService = CreateService<ISAPIPayLiabilityEventService>());
        }

        private IPresentationPayrollService GetPrentationPayrollService()
        {
            return _presentationPayrollService ?? (_presentationPayrollService = CreateService<IPresentationPayrollService>());
        }

        private ISAPIEmployeePaymentEventService GetEmployeePaymentEventService()
        {
            return _employeePaymentEventService ?? (_employeePaymentEventService = CreateService<ISAPIEmployeePaymentEventService>());
        }

        private ISAPICardService GetCardService()
        {
            return _cardService ?? (_cardService = CreateService<ISAPICardService>());
        }

        private ISAPIAccountService GetAccountService()
        {
            return _accountService ?? (_accountService = CreateService<ISAPIAccountService>());
        }

        private ISAPIAccountBalanceService GetAccountBalanceService()
        {
            return _accountBalanceService ?? (_accountBalanceService = CreateService<ISAPIAccountBalanceService>());
        }

        /// <summary>
        /// Rejects a container with no event before processing starts; PerformProcessing also
        /// checks for a null event and returns no results in that case.
        /// </summary>
        protected override void PreValidateContainer(IPayLiabilitiesContainer container)
        {
            if (container.PayLiabilityEvent == null)
            {
                throw new ArgumentException("You must provide an Pay Liabilities Event to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPayLiabilitiesContainer container, bool ignoreWarnings)
        {
            var payLiabilityEvent = container.PayLiabilityEvent;
            if (payLiabilityEvent == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // Ids must be turned into events first, because AddLine reads
            // row.ListOfEmployeePayments and adds nothing for a row whose list is empty.
            GetEmploymentPaymentEventList(container);

            if (container.RowList != null)
            {
                // Lines are cleared and rebuilt only when RowList is not null; a null RowList
                // leaves the event's existing lines as they were. Rows that yield no line, such as
                // an empty payment list or superannuation with no type, contribute nothing.
                payLiabilityEvent.Lines.Clear();
                foreach (var row in container.RowList)
                {
                    AddLine(container, row.ListOfEmployeePayments, row.LiabilityType, row.PayrollCategoryId, row.CardId, row.SuperannuationType);
                }
            }

            // Any error-severity result stops the save, and the results are returned with nothing
            // updated.
            var results = ValidateObject(container.PayLiabilityEvent, session, context);
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }

            if (!ignoreWarnings)
            {
                // Unless ignoreWarnings is set, any warning also stops the save, except the
                // mandatory line-level tag warning, which never blocks. For example, results
                // holding only that warning with ignoreWarnings false still go on to the update.
                if (results.Any(x => x.Severity == Severity.Warning && x.Code != ValidationCodes.RuleDocumentHasMandatoryLineLevelTagWithoutTags))
                {
                    return results;
                }
            }

            // The saved id is recorded only when the update hands back an event.
            results = UpdateServiceObject<ISAPIPayLiabilityEventService, IPayLiabilityEvent>(payLiabilityEvent, out var savedPayLiabilityEvent);
            if (savedPayLiabilityEvent != null)
            {
                _updatedPayLiabilitiesId = savedPayLiabilityEvent.Id;
            }

            // SubmitChanges runs after the update whatever results it returned, and those results
            // are passed back as they are.
            session.SubmitChanges();

            return results;
        }

        /// <summary>
        /// Clearing the field first keeps an id from an earlier call from being reported. The
        /// finally block copies it out, so updatedId stays null unless PerformProcessing saved an
        /// event during this call.
        /// </summary>
        public bool ProcessContainer(IPayLiabilitiesContainer container, out IEnumerable<IValidationResult> results, out int? updatedId)
        {
            try
            {
                _updatedPayLiabilitiesId = null;
                return ProcessContainer(container, out results);
            }
            finally
            {
                updatedId = _updatedPayLiabilitiesId;
            }
        }

        /// <summary>
        /// For each row, looks up every id in ListOfEmployeePaymentsId and appends the event to
        /// ListOfEmployeePayments. Ids with no matching event are skipped, and a null RowList does
        /// nothing.
        /// </summary>
        private void GetEmploymentPaymentEventList(IPayLiabilitiesContainer container)
        {
            if (container.RowList == null)
            {
                return;
            }

            foreach (var row in container.RowList)
            {
                foreach (var listOfEmployeePaymentId in row.ListOfEmployeePaymentsId)
                {
                    var employeePaymentEvent = GetEmployeePaymentEventService().GetItemById(listOfEmployeePaymentId);

                    if (employeePaymentEvent != null)
                    {
                        // Taken together, the condition adds an event only when the list does not
                        // already contain it, by whatever equality Contains uses. This keeps
                        // repeated ids from adding the same event twice.
                        if (!row.ListOfEmployeePayments.Any() || row.ListOfEmployeePayments.Any() && !row.ListOfEmployeePayments.Contains(employeePaymentEvent))
                        {
                            row.ListOfEmployeePayments.Add(employeePaymentEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without a line when the payment list is empty. The liability type picks the line
        /// builder, and cardId is used only on the superannuation path. Superannuation with no
        /// superannuation type, and any liability type not in the switch, add no line.
        /// </summary>
        private void AddLine(IPayLiabilitiesContainer container, ICollection<IEmployeePaymentEvent> listOfEmployeePayments, PayLiabilityType liabilityType, int payrollCategoryId, int cardId, SuperannuationType? superannuationType)
        {
            if (listOfEmployeePayments.Count <= 0)
                return;

            var payLiabilityEvent = container.PayLiabilityEvent;

            switch (liabilityType)
            {
                case PayLiabilityType.Deduction:
                    var newDeductionLine = GetPayLiabilityEventService().GetNewDeductionLine(listOfEmployeePayments, payrollCategoryId);
                    payLiabilityEvent.Lines.Add(newDeductionLine);
                    break;

                case PayLiabilityType.Expense:
                    var newExpenseLine = GetPayLiabilityEventService().GetNewExpenseLine(listOfEmployeePayments, payrollCategoryId);
                    payLiabilityEvent.Lines.Add(newExpenseLine);
                    break;

                case PayLiabilityType.Superannuation:
                    if (!superannuationType.HasValue)
                        return;

                    AddSuperannuationLine(container, listOfEmployeePayments, payrollCategoryId, cardId, superannuationType.Value);
                    break;

                case PayLiabilityType.Tax:
                    var newTaxLine = GetPayLiabilityEventService().GetNewTaxLine(listOfEmployeePayments, payrollCategoryId);
                    payLiabilityEvent.Lines.Add(newTaxLine);
                    break;
            }
        }

        /// <summary>
        /// The superannuation type picks the after-tax deduction, before-tax deduction or expense
        /// builder; any other value adds no line.
        /// </summary>
        private void AddSuperannuationLine(IPayLiabilitiesContainer container, IEnumerable<IEmployeePaymentEvent> listOfEmployeePayments, int payrollCategoryId, int cardId, SuperannuationType superannuationType)
        {
            var payLiabilityEvent = container.PayLiabilityEvent;

            switch (superannuationType)
            {
                case SuperannuationType.AfterTax:
                    var newSuperAfterTax = GetPayLiabilityEventService().GetNewSuperannuationDeductionAfterTaxLine(listOfEmployeePayments, payrollCategoryId, cardId);
                    payLiabilityEvent.Lines.Add(newSuperAfterTax);
                    break;

                case SuperannuationType.BeforeTax:
                    var newSuperBeforeTax = GetPayLiabilityEventService().GetNewSuperannuationDeductionBeforeTaxLine(listOfEmployeePayments, payrollCategoryId, cardId);
                    payLiabilityEvent.Lines.Add(newSuperBeforeTax);
                    break;

                case SuperannuationType.Expense:
                    var newSuperExpense = GetPayLiabilityEventService().GetNewSuperannuationExpenseLine(listOfEmployeePayments, payrollCategoryId, cardId);
                    payLiabilityEvent.Lines.Add(newSuperExpense);
                    break;
            }
        }

        /// <summary>
        /// Returns a count rather than a flag: how many of the given ids no longer exist as
        /// employee payment events. For example, ids [4, 7, 9] with only 7 missing give 1, and 0
        /// means all still exist.
        /// </summary>
        public int IsLinesToEventDeleted(IList<int> listOfEmployeePaymentsId)
        {
            return listOfEmployeePaymentsId.Count(pleId => !GetEmployeePaymentEventService().ItemExists(pleId));
        }
    }
}
