using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>What saving a customer payment gave: the sales to print and the ids of the records saved with it.</summary>
    public interface IReceivePaymentContainerResult
    {
        IEnumerable<int> ListOfSaleEventToPrint { get; set; }
        int? SavedReceivePaymentId { get; set; }
        int? SurchargeCashReceiptEventId { get; set; }
        int? MerchantExpenseEventId { get; set; }
        string SavedReceivePaymentEventId { get; set; }
    }
}
