using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A job with its customer, its parent job and the rules a job is checked against.</summary>
    public interface IJobDetailContainer : IObjectContainer
    {
        IJob Job { get; set; }
        ICard CustomerCard { get; }
        IJob ParentJob { get; }
        IList<IBusinessRuleDescriptor> JobValidationRule { get; }
    }
}
