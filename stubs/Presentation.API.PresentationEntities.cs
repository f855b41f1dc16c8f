// Stand-in for the presentation layer's lookup entities (VALNEVIK.Huxley.Presentation.API.PresentationEntities).
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public interface ILookupKey : IEntity
    {
    }

    public interface ICardLookup : IEntity
    {
    }

    public interface ICategorySummary : IEntity
    {
    }

    public interface IAccountSummary : IEntity
    {
        bool IsCredit { get; set; }
    }

    public interface IBuildOrBuySummary : IEntity
    {
    }

    public interface IEmploymentClassificationSummary : IEntity
    {
    }

    public interface ISuperannuationFundSummary : IEntity
    {
    }

    public interface IItemSummary : IEntity
    {
    }

    public interface IJobSummary : IEntity
    {
    }

    public interface ICommentSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IShippingMethodSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IReferralSourceSummary : IEntity
    {
        string Description { get; set; }
    }

    public interface IPaymentMethodSummary : IEntity
    {
        string Description { get; set; }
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
