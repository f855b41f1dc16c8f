using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.MSuper;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>The pay superannuation screen: the payment, what is owed to the funds, and the online batch it was sent in.</summary>
    [Serializable]
    public class PaySuperannuationContainer : IPaySuperannuationContainer
    {
        public IPaySuperannuationEvent PaySuperannuationEvent { get; set; }
        public IList<IPaySuperSummaryProjection> PaySuperannuationSummaryList { get; set; }
        public string NextEventId { get; set; }
        public ISuperBatchPayment BatchPayment { get; set; }
        public string AuthenticationToken { get; set; }
    }
}
