// Stand-in for the service layer's time billing services (VALNEVIK.Huxley.Services.API.TimeBilling.Services).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Services.API.TimeBilling.Services
{
    public interface IActivitySlipTransactionService : IService
    {
        IActivitySlipTransactionLine GetNewLine(int activitySlipId, decimal amount, decimal units);
        IActivitySlipTransaction GetItemById(int id);
    }

    public interface ISAPIActivitySlipService : IIntBusinessObjectService<IActivitySlip>
    {
        IEnumerable<IActivitySlip> GetActivitySlipByCardId(int cardId);
        IEnumerable<IActivitySlip> GetItemsByDateRange(IDataSession session, int cardId, DateTime dateFrom, DateTime dateTo);
        IActivitySlip GetItemById(IDataSession session, int id);
        IActivitySlip InsertItem(IDataSession session, IActivitySlip activitySlip, out IEnumerable<IValidationResult> validationResults);
        IActivitySlip UpdateItem(IDataSession session, IActivitySlip activitySlip, out IEnumerable<IValidationResult> validationResults);
        void DeleteItem(IDataSession session, int id);
        IEnumerable<ISaleEventSlipLineProjection> GetSaleEventSlipTransactionLineProjection(IDataSession session, IEnumerable<int> slipIds);
    }
}
