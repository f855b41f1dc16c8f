using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.DataAccessLayer.ChangeTracker;
using VALNEVIK.Huxley.Utilities.ArgumentValidation;
using IPayRunTemplateReferenceDataContainer = VALNEVIK.Huxley.ApplicationServices.Container.API.IPayRunTemplateReferenceDataContainer;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    // The values here are persisted in serialised form so the object graph must only contain primitive
    // types or serialisable microcontainers. Recheck all properties if you need to change something here.
    public class PayRunTemplateReferenceDataContainer : IPayRunTemplateReferenceDataContainer
    {
        /// <summary>
        /// Everything reachable from these properties becomes part of the persisted graph,
        /// including the pay run.
        /// </summary>
        public IPayRunReferenceDataContainer ReferenceDataContainer { get; set; }

        public IPayRun PayRun { get; set; }

        /// <summary>
        /// Each projection in this list is persisted with the container, so every implementation
        /// stored here must itself be serialisable.
        /// </summary>
        public IList<ITimesheetEntryCalculationProjection> UnprocessedTimesheets { get; set; }
    }
}
