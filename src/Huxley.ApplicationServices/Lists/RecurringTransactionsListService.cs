using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Lists
{
    /// <summary>Deleting a schedule's actions and the templates that no other schedule uses.</summary>
    public partial class RecurringTransactionsListService
    {
        /// <summary>Deletes the schedule's action that creates a transaction from a template, and gives it back.</summary>
        private TAction DeleteAction<TAction, TService>(int actionId)
            where TAction : class, ICreateFromTemplateAction
            where TService : IBusinessObjectService<TAction>
        {
            var service = CompanyFile.Application.CreateService<TService>(CompanyFile);
            var action = service.GetItemById(actionId);
            service.DeleteItems(new[] { actionId });
            return action;
        }

        /// <summary>Deletes the template unless a schedule still uses it.</summary>
        private void CheckAndDeleteTemplate<TTemplate, TService>(int templateId, Func<int, bool> templateUsed)
            where TTemplate : class
            where TService : IBusinessObjectService<TTemplate>
        {
            if (!templateUsed(templateId))
            {
                CompanyFile.Application.CreateService<TService>(CompanyFile).DeleteItems(new[] { templateId });
            }
        }
    }
}
