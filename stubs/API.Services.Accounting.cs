// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Accounting).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashPaymentService : IBusinessObjectService<ICashPaymentEvent>
    {
        ICashPaymentEventElectronicPaymentFromCashPaymentLine GetNewElectronicPaymentFromCashPaymentLine();
        ICashPaymentEventElectronicPaymentFromPayBillLine GetNewElectronicPaymentFromPayBillLine();
        ICashPaymentEventElectronicPaymentFromEmployeePaymentLine GetNewElectronicPaymentFromEmployeePaymentLine();
        ICashPaymentEventElectronicPaymentFromPayLiabilityLine GetNewElectronicPaymentFromPayLiabilityLine();
    }

    public interface IIntCashPaymentEventService : IIntBusinessObjectService<ICashPaymentEvent> { }

    public interface IPayBillEventService : IBusinessObjectService<IPayBillEvent>
    {
        IPayBillEventLine GetNewEventLine();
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
}
