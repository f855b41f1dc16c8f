using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A job's expenses to reimburse to a card: those reimbursed already and those still to reimburse.</summary>
    public interface IJobReimburseContainer : IObjectContainer
    {
        List<IJobReimburseSummary> JobsReimbursed { get; set; }
        List<IJobReimburseSummary> JobsToReimbursed { get; set; }
        ICard Card { get; set; }
        bool IsReimbursed { get; set; }
    }
}
