// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.TimeBilling).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.TimeBilling
{
    public interface IActivity : IAggregateRoot
    {
    }

    public interface IActivitySlip : IAggregateRoot
    {
        int? JobId { get; set; }
        decimal AdjustmentCount { get; set; }
        decimal AdjustmentAmount { get; set; }
        decimal AlreadyBilledCount { get; set; }
        decimal AlreadyBilledAmount { get; set; }
    }

    /// <summary>The activity slips a time billing invoice bills, one line each.</summary>
    public interface IActivitySlipTransaction : IAggregateRoot
    {
        int CustomerId { get; set; }
        DateTime ActivitySlipTransactionDate { get; set; }
        IList<IActivitySlipTransactionLine> Lines { get; }
    }

    public interface IActivitySlipTransactionLine : IBusinessObject
    {
        int ActivitySlipId { get; set; }
        decimal Amount { get; set; }
        decimal Units { get; set; }
    }
}
