/*
 * Declares the input that every IPayRunTemplateContainerService call takes: reference data, the
 * pay run, and the timesheet entries not yet processed.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunTemplateReferenceDataContainer : IObjectContainer
    {
        IPayRunReferenceDataContainer ReferenceDataContainer { get; set; }
        IPayRun PayRun { get; set; }
        IList<ITimesheetEntryCalculationProjection> UnprocessedTimesheets { get; set; }
    }
}
