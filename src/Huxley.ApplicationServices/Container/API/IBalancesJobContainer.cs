/*
 * Holds the budgets of one job, identified by its int job id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesJobContainer : IObjectContainer
    {
        List<IJobBudget> JobBudgets { get; set; }
        int JobId { get; set; }
    }
}
