using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The deposit being prepared (a receipt into the bank account) and the receipts the user had selected for it.</summary>
    public interface IPrepareBankDepositContainer : IObjectContainer
    {
        ICashReceiptEvent CashReceipt { get; set; }
        string CashReceiptNextEventId { get; }
        IList<int> StoredSelectedItemIds { get; }
    }
}
