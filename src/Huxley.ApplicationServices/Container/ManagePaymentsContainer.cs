/*
 * Serializable container for managing batch payments. It holds the batches listed, the batch
 * status projections to refresh, and an authentication token.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ManagePaymentsContainer : IManagePaymentsContainer
    {
        public IList<IBatchPaymentProjection> BatchPayments { get; set; }
        /// <summary>
        /// Holds status projections rather than bare int ids, despite its name.
        /// </summary>
        public IList<IBatchPaymentStatusProjection> BatchPaymentIdsToRefresh { get; set; }
        public string AuthenticationToken { get; set; }
    }
}
