// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities), its sales part: invoices (sale events), orders, quotes,
// payments received, settling customer returns and cash receipts. Their instances are the generic entity stand-in (GenericEntity).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>Settles a customer's return (credit) against invoices, a finance charge or a discount.</summary>
    public interface ISettleSaleReturnEvent : IAggregateRoot
    {
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        IList<ISettleSaleReturnEventLineBase> Lines { get; }
    }
}
