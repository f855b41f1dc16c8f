/*
 * Holds the state of a bank deposit in preparation: the cash receipt event, the next event id for
 * it, and stored selected item ids. Only the receipt has a public setter.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;

    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;

    [Serializable]
    public class PrepareBankDepositContainer : IPrepareBankDepositContainer
    {
        public ICashReceiptEvent CashReceipt { get; set; }

        public string CashReceiptNextEventId { get; internal set; }

        public IList<int> StoredSelectedItemIds { get; internal set; }
    }
}
