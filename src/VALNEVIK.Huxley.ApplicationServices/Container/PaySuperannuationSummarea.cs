/*
 * Plain data object returned by the pay-super load, save and registration operations. The service
 * copies only the members each caller needs from it.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.MIntegration;
using VALNEVIK.Huxley.API.MSuper;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class PaySuperannuationContainerResult
    {
        /// <summary>
        /// May be null; the registration step checks for that before looking for Validation
        /// severity.
        /// </summary>
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public IPaySuperannuationEvent PaySuperannuationEvent { get; set; }
        public bool IsFinanciallyEditable { get; set; }
        public IList<IPaySuperSummaryProjection> PaySuperannuationSummaryList { get; set; }
        public string NextEventId { get; set; }
        public ISuperBatchPayment BatchPayment { get; set; }
    }
}
