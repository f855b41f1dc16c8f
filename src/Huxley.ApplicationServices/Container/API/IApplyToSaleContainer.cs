/*
 * Holds a settle sale return event, an optional finance charge sale, and discounts that map each
 * sale event to its settle sale return event.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IApplyToSaleContainer : IObjectContainer
    {
        ISettleSaleReturnEvent SettleSaleReturnEvent { get; set; }
        ISaleEvent FinanceCharge { get; set; }
        IDictionary<ISaleEvent, ISettleSaleReturnEvent> Discounts { get; set; }
    }
}
