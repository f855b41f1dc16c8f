// Stand-in for the product's API model (VALNEVIK.Huxley.API.DTO): the pay run's data as the new stack hands it to and fro.
using System;

namespace VALNEVIK.Huxley.API.DTO
{
    public interface IPayRun
    {
        DateTime PaymentDate { get; set; }
        DateTime? TaxTableRevisionDate { get; set; }
    }

    public interface IPayRunParameters
    {
        DateTime PaymentDate { get; set; }
        DateTime? TaxTableRevisionDate { get; set; }
        IPayRunFilter Filter { get; set; }
        IPayRunLeaveInAdvance LeaveInAdvance { get; set; }
    }

    public interface IPayRunFilter
    {
    }

    public interface IPayRunLeaveInAdvance
    {
    }

    public interface IPayRunStatus
    {
    }

    public interface IPayRunReferenceDataContainer
    {
    }

    public interface IPayRunUIOnlyData
    {
    }

    public interface IPayRunDocument
    {
    }

    /// <summary>The period of a pay run that the old stack still has open.</summary>
    [Serializable]
    public class ActivePayRunOldStackParams
    {
        public DateTime PayPeriodStart { get; set; }
        public DateTime PayPeriodEnd { get; set; }
    }
}
