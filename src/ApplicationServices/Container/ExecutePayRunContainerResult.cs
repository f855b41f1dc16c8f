/*
 * Carries the outcome of executing a pay run as two serializable collections: the validation
 * results and the pay run summary projections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ExecutePayRunContainerResult
    {
        public ExecutePayRunContainerResult()
        {
            // Both start as empty sequences rather than null, so a result with nothing to report
            // can be enumerated directly, though the public setters can still assign null.
            ValidationResults = Enumerable.Empty<IValidationResult>();
            PayRunSummary = Enumerable.Empty<IPayRunSummaryProjection>();
        }

        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public IEnumerable<IPayRunSummaryProjection> PayRunSummary { get; set; }
    }
}
