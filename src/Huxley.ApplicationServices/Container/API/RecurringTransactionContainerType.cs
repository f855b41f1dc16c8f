namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The type of transaction a recurring schedule records, which picks the template container that handles it.</summary>
    public enum RecurringTransactionContainerType
    {
        Unknown = 0,
        TransferMoney,
        CashPayment,
        CashReceipt,
        SaleQuote,
        Sale,
        GeneralAccountingEvent,
        PurchaseOrder,
        SaleOrder,
        PurchaseQuote,
        PurchaseBill
    }
}
