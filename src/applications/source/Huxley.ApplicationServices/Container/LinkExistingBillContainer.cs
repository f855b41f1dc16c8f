/*
 * Serializable holder for a purchase-event filter and a list of purchase-event projections;
 * LinkExistingBillContainerService.GetPurchaseEvents replaces the list.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [Serializable]
  public class LinkExistingBillContainer
  : ILinkExistingBillContainer, IObjectContainer
  {
    ///<inheritdoc />
    public IGetPurchaseEventsFilter Filter { get; set; }

    ///<inheritdoc />
    public IList<IPurchaseEventProjection> PurchaseEvents { get; set; }
  }
}
