/*
 * Container for the to-do list. It holds lists of open sales and purchases, recurring
 * transactions, sales and purchases, sale and purchase orders, expiring discounts, stock alerts
 * and contact alerts. ContainerType picks recurring transactions, recurring sales or contact
 * alerts. The schedule ids with their date, the contact log ids to remove and the custom email
 * content are the inputs used when that part is processed.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IToDoListContainer : IObjectContainer
    {
        IEnumerable<IOpenSaleList> OpenSales { get; set; }
        IEnumerable<IOpenPurchaseList> OpenPurchases { get; set; }
        IEnumerable<IScheduleList> RecurringTransactions { get; set; }
        IEnumerable<IScheduleList> RecurringSales { get; set; }
        IEnumerable<IScheduleList> RecurringPurchases { get; set; }
        IEnumerable<ISaleOrderList> SaleOrders { get; set; }
        IEnumerable<IPurchaseOrderList> PurchaseOrders { get; set; }
        /// <summary>
        /// Shares the open purchase list item type with OpenPurchases.
        /// </summary>
        IEnumerable<IOpenPurchaseList> ExpiringDiscounts { get; set; }
        IEnumerable<IStockAlertList> StockAlerts { get; set; }
        IEnumerable<IContactAlertList> ContactAlerts { get; set; }
        ToDoContainerType ContainerType { get; set; }
        IEnumerable<int> RecurringTransactionScheduleIds { get; set; }
        DateTime RecurringTransactionDate { get; set; }
        IEnumerable<int> ContactLogIdsToRemove { get; set; }
        ICustomEmailContent CustomEmailContent { get; set; }
    }
}
