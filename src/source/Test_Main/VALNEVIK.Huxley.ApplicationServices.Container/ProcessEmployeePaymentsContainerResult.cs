/*
 * Result of processing employee payments, holding validation results and a pay run summary. The
 * constructor starts ValidationResults as an empty sequence, so it is only null if a caller
 * assigns null. PayRunSummary starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ProcessEmployeePaymentsContainerResult : IProcessEmployeePaymentsContainerResult
    {
        public ProcessEmployeePaymentsContainerResult()
        {
            ValidationResults = Enumerable.Empty<IValidationResult>();
        }

        public IEnumerable<IValidationResult> ValidationResults { get; set; }

        public IEnumerable<IPayRunSummaryProjection> PayRunSummary { get; set; }
    }
}
