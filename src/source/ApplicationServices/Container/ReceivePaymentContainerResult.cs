/*
 * The serializable result of a receive-payment operation: sale event ids to print, the saved
 * payment id, optional surcharge and merchant expense event ids, and the saved event id as a
 * string.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ReceivePaymentContainerResult : IReceivePaymentContainerResult
    {
        public IEnumerable<int> ListOfSaleEventToPrint { get; set; }

        public Nullable<int> SavedReceivePaymentId { get; set; }

        public Nullable<int> SurchargeCashReceiptEventId { get; set; }

        public Nullable<int> MerchantExpenseEventId { get; set; }

        public string SavedReceivePaymentEventId { get; set; }
    }
}
