/*
 * Declares the pay superannuation container: the payment event, summary rows, next event id, a
 * batch payment, and an authentication token for the super service calls.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.MSuper;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPaySuperannuationContainer : IObjectContainer
    {
        IPaySuperannuationEvent PaySuperannuationEvent { get; set; }
        IList<IPaySuperSummaryProjection> PaySuperannuationSummaryList { get; set; }
        string NextEventId { get; set; }
        ISuperBatchPayment BatchPayment { get; set; }
        string AuthenticationToken { get; set; }
    }
}
