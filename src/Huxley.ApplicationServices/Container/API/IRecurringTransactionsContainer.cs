/*
 * Holds the recurring transaction schedules that are listed, as schedule summaries.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRecurringTransactionsContainer : IObjectContainer
    {
        IEnumerable<IScheduleList> ScheduleList { get; set; }
    }
}
