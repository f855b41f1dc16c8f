// Stand-in for the presentation layer's lookup entities (VALNEVIK.Huxley.Presentation.API.PresentationEntities).
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public interface ILookupKey : IEntity
    {
    }

    public interface ICategorySummary : IEntity
    {
    }

    public interface IBuildOrBuySummary : IEntity
    {
    }

    public interface IPrintingChequeSummary : IEntity
    {
        DateTime DateOccurred { get; }
        string ChequeNumber { get; }
        PrintingChequeType ChequeType { get; }
        bool IsDeletable { get; }
    }

    public enum PrintingChequeType
    {
        CashPayment,
        PayBill,
        PayRefund,
        EmployeePayment
    }

    [Serializable]
    public class ObjectSetDetails
    {
        public bool IsDeltaUpdate { get; set; }
    }
}
