/*
 * Deletes a recurring-transaction schedule together with the actions it drives and, through
 * per-type helpers, the templates those actions were created from. DeleteByScheduleId runs
 * everything inside one HuxleyTransactionScope. It loads the schedule first so its action ids are
 * still known after the schedule is deleted, deletes the schedule, then handles each action id
 * using the action and template service types chosen by TemplateType. The schedule kind selects
 * between the periodic and sub-periodic services, and any other kind raises NotSupportedException.
 * Schedule services are resolved from the company file's application on every call rather than
 * cached.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.EnvironmentEvents;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;
using ScheduleType = VALNEVIK.Huxley.Presentation.API.PresentationEntities.ScheduleType;
using TemplateType = VALNEVIK.Huxley.Presentation.API.PresentationEntities.TemplateType;

namespace VALNEVIK.Huxley.ApplicationServices.Lists
{
    [RegisterProfiledType(typeof(IRecurringTransactionsListService), ProductCode.Core)]
    [EndpointContract(typeof(IRecurringTransactionsListService))]
    public partial class RecurringTransactionsListService : ApplicationServiceBase, IRecurringTransactionsListService
    {
        public RecurringTransactionsListService(ICompanyFile cf) : base(cf)
        {
        }

        public void DeleteByScheduleId(int scheduleId, ScheduleType scheduleType, TemplateType templateType)
        {
            // The connection is cast with as, so a connection that is not an ISAPIConnection
            // reaches the scope as null. Every deletion below shares this one scope.
            using (var ts = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                // Loaded before deleting because its Actions list is read after the schedule
                // itself is gone. An unsupported scheduleType throws here, before anything has
                // been deleted.
                var schedule = GetSchedule(scheduleId, scheduleType);

                DeleteSchedule(scheduleId, scheduleType);
                // Each entry of Actions is an action id. Actions are removed after their schedule,
                // so the template usage checks in DeleteActionAndTemplate run once the schedule's
                // own deletion has been issued.
                schedule.Actions.ForEach(actionId => DeleteActionAndTemplate(templateType, actionId));

                // Reached only when the schedule and every action were deleted without an
                // exception, which marks the scope to commit.
                ts.Complete();
            }
        }

        /// <summary>
        /// Both services return the loaded item as an IPeriodicSchedule, and DeleteByScheduleId
        /// reads only its Actions list.
        /// </summary>
        private IPeriodicSchedule GetSchedule(int scheduleId, ScheduleType scheduleType)
        {
            switch (scheduleType)
            {
                case ScheduleType.PeriodicSchedule:
                    return GetPeriodicScheduleService().GetItemById(scheduleId);
                case ScheduleType.SubPeriodicSchedule:
                    return GetSubPeriodicScheduleService().GetItemById(scheduleId);
            }

            // Reached for any ScheduleType other than the two handled cases.
            throw new NotSupportedException("ScheduleType");
        }

        /// <summary>
        /// Uses the same dispatch as GetSchedule, so the schedule is deleted through the same
        /// service it was loaded from.
        /// </summary>
        private void DeleteSchedule(int scheduleId, ScheduleType scheduleType)
        {
            switch (scheduleType)
            {
                case ScheduleType.PeriodicSchedule:
                    GetPeriodicScheduleService().DeleteItem(scheduleId);
                    break;
                case ScheduleType.SubPeriodicSchedule:
                    GetSubPeriodicScheduleService().DeleteItem(scheduleId);
                    break;
                default:
                    throw new NotSupportedException("ScheduleType");
            }
        }

        /// <summary>
        /// Handles one action id. It deletes the action through the service matching templateType,
        /// takes the TemplateId from the action that DeleteAction returns, and passes that id with
        /// a predicate telling whether any schedule still references the template. A TemplateType
        /// with no case here leaves the action and its template untouched.
        /// </summary>
        private void DeleteActionAndTemplate(TemplateType templateType, int actionId)
        {
            // Created once per action and captured by every usage predicate below.
            var presentationService = CompanyFile.Application.CreateService<IPresentationService>(CompanyFile);

            // Shared by the five event-template kinds (cash payment, cash receipt, general
            // accounting, purchase event and sale event), which are all looked up through one
            // schedule query. Order, quote and transfer-money templates each pass their own query
            // instead.
            Func<int, bool> eventTemplateUsed = tId => presentationService.GetSchedulesByEventTemplateId(tId).Any();
            switch (templateType)
            {
                case TemplateType.CashPaymentEventTemplate:
                {
                    // The template id is read from the action object that DeleteAction returns, so
                    // it is still available after the action has been deleted.
                    var action = DeleteAction<ICreateCashPaymentEventFromTemplateAction, ICreateCashPaymentEventFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<ICashPaymentEventTemplate, ICashPaymentEventTemplateService>(action.TemplateId, eventTemplateUsed);
                }
                    break;
                case TemplateType.CashReceiptEventTemplate:
                {
                    var action = DeleteAction<ICreateCashReceiptEventFromTemplateAction, ICreateCashReceiptEventFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<ICashReceiptEventTemplate, ICashReceiptEventTemplateService>(action.TemplateId, eventTemplateUsed);
                }
                    break;
                case TemplateType.GeneralAccountingEventTemplate:
                {
                    var action = DeleteAction<ICreateGeneralAccountingEventFromTemplateAction, ICreateGeneralAccountingEventFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<IGeneralAccountingEventTemplate, IGeneralAccountingEventTemplateService>(action.TemplateId, eventTemplateUsed);
                }
                    break;
                case TemplateType.PurchaseEventTemplate:
                {
                    var action = DeleteAction<ICreatePurchaseEventFromTemplateAction, ICreatePurchaseEventFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<IPurchaseEventTemplate, IPurchaseEventTemplateService>(action.TemplateId, eventTemplateUsed);
                }
                    break;
                case TemplateType.PurchaseOrderTemplate:
                {
                    var action = DeleteAction<ICreatePurchaseOrderFromTemplateAction, ICreatePurchaseOrderFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<IPurchaseOrderTemplate, IPurchaseOrderTemplateService>(action.TemplateId,
                        tId => presentationService.GetSchedulesByPurchaseOrderTemplateId(tId).Any());
                }
                    break;
                case TemplateType.PurchaseQuoteTemplate:
                {
                    var action = DeleteAction<ICreatePurchaseQuoteFromTemplateAction, ICreatePurchaseQuoteFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<IPurchaseQuoteTemplate, IPurchaseQuoteTemplateService>(action.TemplateId,
                        tId => presentationService.GetSchedulesByPurchaseQuoteTemplateId(tId).Any());
                }
                    break;
                case TemplateType.SaleEventTemplate:
                {
                    var action = DeleteAction<ICreateSaleEventFromTemplateAction, ICreateSaleEventFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<ISaleEventTemplate, ISaleEventTemplateService>(action.TemplateId, eventTemplateUsed);
                }
                    break;
                case TemplateType.SaleOrderTemplate:
                {
                    var action = DeleteAction<ICreateSaleOrderFromTemplateAction, ICreateSaleOrderFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<ISaleOrderTemplate, ISaleOrderTemplateService>(action.TemplateId,
                        tId => presentationService.GetSchedulesBySaleOrderTemplateId(tId).Any());
                }
                    break;
                case TemplateType.SaleQuoteTemplate:
                {
                    var action = DeleteAction<ICreateSaleQuoteFromTemplateAction, ICreateSaleQuoteFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<ISaleQuoteTemplate, ISaleQuoteTemplateService>(action.TemplateId,
                        tId => presentationService.GetSchedulesBySaleQuoteTemplateId(tId).Any());
                }
                    break;
                case TemplateType.TransferMoneyEventTemplate:
                {
                    var action = DeleteAction<ICreateTransferMoneyFromTemplateAction, ICreateTransferMoneyFromTemplateActionService>(actionId);
                    CheckAndDeleteTemplate<ITransferMoneyEventTemplate, ITransferMoneyTemplateService>(action.TemplateId,
                        tId => presentationService.GetSchedulesByTransferMoneyTemplateId(tId).Any());
                }
                    break;
            }
        }

        /// <summary>
        /// A new service instance is resolved on every call, so GetSchedule and DeleteSchedule each
        /// get their own.
        /// </summary>
        protected IPeriodicScheduleService GetPeriodicScheduleService()
        {
            return CompanyFile.Application.CreateService<IPeriodicScheduleService>(CompanyFile);
        }

        protected ISubPeriodicScheduleService GetSubPeriodicScheduleService()
        {
            return CompanyFile.Application.CreateService<ISubPeriodicScheduleService>(CompanyFile);
        }
    }
}
