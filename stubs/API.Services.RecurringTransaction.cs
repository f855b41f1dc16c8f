// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.RecurringTransaction): recurring transaction schedules.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.RecurringTransaction
{
    public interface IScheduleService : IService
    {
        IEventCreatedFromTemplate PerformScheduleAction(int scheduleId, DateTime date);
        IEventCreatedFromTemplate PerformScheduleAction(int scheduleId, DateTime date, out IEnumerable<IValidationResult> results);
    }

    /// <summary>The event a schedule's action recorded, and whom to notify of it.</summary>
    public interface IEventCreatedFromTemplate
    {
        ActionTemplateType ActionType { get; }
        int EventId { get; }
        int NotifyUserId { get; }
    }

    public interface ICreateSaleOrderFromTemplateActionService : IActionServiceBase<ICreateSaleOrderFromTemplateAction> { }
    public interface IPromptUserToCreateSaleOrderFromTemplateActionService : IActionServiceBase<IPromptUserToCreateSaleOrderFromTemplateAction> { }
    public interface ICreatePurchaseOrderFromTemplateActionService : IActionServiceBase<ICreatePurchaseOrderFromTemplateAction> { }
    public interface IPromptUserToCreatePurchaseOrderFromTemplateActionService : IActionServiceBase<IPromptUserToCreatePurchaseOrderFromTemplateAction> { }
    public interface ICreatePurchaseQuoteFromTemplateActionService : IActionServiceBase<ICreatePurchaseQuoteFromTemplateAction> { }
    public interface IPromptUserToCreatePurchaseQuoteFromTemplateActionService : IActionServiceBase<IPromptUserToCreatePurchaseQuoteFromTemplateAction> { }
    public interface IPeriodicScheduleService : IBusinessObjectService<IPeriodicSchedule>, IDeletingService { }
    public interface ISubPeriodicScheduleService : IBusinessObjectService<ISubPeriodicSchedule>, IDeletingService { }
}
