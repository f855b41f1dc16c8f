using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>The payments an in-tray document may be linked to, found by a filter.</summary>
    public interface ILinkExistingPaymentContainer : IObjectContainer
    {
        IGetPaymentEventsFilter Filter { get; set; }
        IList<IPaymentEventProjection> PaymentEvents { get; set; }
    }
}
