/*
 * Declares what processing employee payments returns: the validation results and the pay run
 * summary projections, both as settable sequences.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessEmployeePaymentsContainerResult
    {
        IEnumerable<IValidationResult> ValidationResults { get; set; }
        IEnumerable<IPayRunSummaryProjection> PayRunSummary { get; set; }
    }
}
