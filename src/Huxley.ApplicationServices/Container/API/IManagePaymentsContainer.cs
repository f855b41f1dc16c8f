/*
 * Holds batch payments, the batch statuses to refresh and an authentication token.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IManagePaymentsContainer : IObjectContainer
    {
        IList<IBatchPaymentProjection> BatchPayments { get; set; }
        IList<IBatchPaymentStatusProjection> BatchPaymentIdsToRefresh { get; set; }
        string AuthenticationToken { get; set; }
    }
}
