/*
 * Serializable container holding only an invoice GUID.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [Serializable]
  public class OnlineInvoiceContainer
  : IOnlineInvoiceContainer, IObjectContainer
  {
    ///<inheritdoc />
    public Guid InvoiceGuid { get; set; }
  }
}
