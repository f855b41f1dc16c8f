/*
 * Declares the invoice service's own members: a build, buy or back-order list and a negative
 * inventory check for item lines, and the private URL of an online invoice.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleEventContainerService : IObjectContainerBusinessService<ISaleEventContainer>
    {
        IList<IBackOrderListSummary> GetBuildBuyOrBackOrderList(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines);

        bool IsNegativeInventory(int saleEventId, bool isNew, List<SaleEventItemLineObject> saleItemLines, out IEnumerable<IBackOrderListSummary> backOrderList);

        /// <summary>
        /// Takes the invoice's Guid, not its int id.
        /// </summary>
        string GetOnlineInvoicePrivateUrl(Guid invoiceId);
    }
}
