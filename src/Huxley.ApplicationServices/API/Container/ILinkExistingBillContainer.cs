using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>The bills an in-tray document may be linked to, found by a filter.</summary>
    public interface ILinkExistingBillContainer : IObjectContainer
    {
        IGetPurchaseEventsFilter Filter { get; set; }
        IList<IPurchaseEventProjection> PurchaseEvents { get; set; }
    }
}
