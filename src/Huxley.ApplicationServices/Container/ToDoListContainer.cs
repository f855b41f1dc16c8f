using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The container object for the ToDoList screen
    /// </summary>
    [Serializable]
    public class ToDoListContainer : IToDoListContainer
    {
        #region shared properties

        public IEnumerable<Presentation.API.PresentationEntities.IOpenSaleList> OpenSales { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.IOpenPurchaseList> OpenPurchases { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.IScheduleList> RecurringTransactions { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.IScheduleList> RecurringSales { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.IScheduleList> RecurringPurchases { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.ISaleOrderList> SaleOrders { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.IPurchaseOrderList> PurchaseOrders { get; set; }

        /// <summary>
        /// Expiring discounts reuse the open-purchase list shape and are sorted by due date, like
        /// OpenPurchases.
        /// </summary>
        public IEnumerable<Presentation.API.PresentationEntities.IOpenPurchaseList> ExpiringDiscounts { get; set; }

        public IEnumerable<Presentation.API.IStockAlertList> StockAlerts { get; set; }

        public IEnumerable<Presentation.API.PresentationEntities.IContactAlertList> ContactAlerts { get; set; }


        #endregion shared properties

        public ToDoContainerType ContainerType { get; set; }

        public IEnumerable<int> RecurringTransactionScheduleIds { get; set; }

        /// <summary>
        /// Passed unchanged to every schedule action in a recurring run, so all schedules in one
        /// request use the same date.
        /// </summary>
        public DateTime RecurringTransactionDate { get; set; }


        // ToDoList - Contact Alert
        public IEnumerable<int> ContactLogIdsToRemove { get; set; }
        public ICustomEmailContent CustomEmailContent { get; set; }
    }
}
