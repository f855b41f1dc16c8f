/*
 * Carries account summaries together with the budgets of those accounts; both are get-only to
 * users of the container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAccountBudgetContainer : IObjectContainer
    {
        IEnumerable<IAccountsSummary> Accounts { get; }
        IEnumerable<IAccountBudget> AccountBudgets { get; }
    }
}
