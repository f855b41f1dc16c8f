// Stand-in for the service layer's recurring transaction services (VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction
{
    public interface ISAPICreateGeneralAccountingEventFromTemplateActionService : IService
    {
        IEnumerable<int> GetSchedulesByTemplateId(IDataSession session, int templateId);
    }

    public interface ISAPIPeriodicScheduleService : IService
    {
        void Reschedule(IDataSession session, IEnumerable<int> scheduleIds, DateTime dateOccurred);
    }
}
