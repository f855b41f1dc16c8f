// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Accounting).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashPaymentService : IBusinessObjectService<ICashPaymentEvent>
    {
        ICashPaymentEventLine GetNewLine();
        ICashPaymentEvent SetTax(ICashPaymentEvent cashPaymentEvent, int lineNumber, ITaxCode taxCode, decimal amount);
        IEnumerable<IJournalTransaction> PreviewEvent(ICashPaymentEvent cashPaymentEvent);
        ICashPaymentEventElectronicPaymentFromCashPaymentLine GetNewElectronicPaymentFromCashPaymentLine();
        ICashPaymentEventElectronicPaymentFromPayBillLine GetNewElectronicPaymentFromPayBillLine();
        ICashPaymentEventElectronicPaymentFromEmployeePaymentLine GetNewElectronicPaymentFromEmployeePaymentLine();
        ICashPaymentEventElectronicPaymentFromPayLiabilityLine GetNewElectronicPaymentFromPayLiabilityLine();
    }

    public interface IIntCashPaymentEventService : IIntBusinessObjectService<ICashPaymentEvent> { }

    public interface ICashReceiptService : IBusinessObjectService<ICashReceiptEvent>
    {
        ICashReceiptEventLine GetNewLine();
        ICashReceiptEvent SetTax(ICashReceiptEvent cashReceiptEvent, int lineNumber, ITaxCode taxCode, decimal amount);
        IEnumerable<IJournalTransaction> PreviewEvent(ICashReceiptEvent cashReceiptEvent);
    }

    public interface IPayBillEventService : IBusinessObjectService<IPayBillEvent>
    {
        IPayBillToPurchaseEventLine GetNewEventLine();
        IPayBillToPurchaseOrderLine GetNewOrderLine();
        string GetNextEventId(int accountId);
    }

    public interface IReceivePaymentEventService : IBusinessObjectService<IReceivePaymentEvent>
    {
        IReceivePaymentEventLine GetNewSaleEventLine();
    }

    public interface ITransferMoneyEventService : IBusinessObjectService<ITransferMoneyEvent> { }

    public interface ISaleEventService : IBusinessObjectService<ISaleEvent>
    {
    }

    public interface IIntSaleEventService : IBusinessObjectService<ISaleEvent> { }

    public interface IPurchaseEventService : IBusinessObjectService<IPurchaseEvent> { }

    public interface IIntPurchaseEventService : IIntBusinessObjectService<IPurchaseEvent>
    {
        string GetNextEventId();
        IPurchaseEventLine GetNewHistoricalLine();
        IPurchaseEvent GetReversal(IPurchaseEvent purchaseEvent);
    }

    public interface ITaxService : IService
    {
        ITaxTransaction CreateTaxTransaction(ITaxCode taxCode, DateTime dateOccurred, decimal amount, bool isTaxExclusive, bool isPurchase, int? foreignCurrencyId);
    }
}
