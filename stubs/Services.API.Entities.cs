// Stand-in for the service layer's entity contracts (VALNEVIK.Huxley.Services.API.Entities).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.Services.API.Entities
{
    public interface ISAPICompanyPreferences : IIntCompanyPreferences
    {
        bool AutoLogForSales { get; set; }
        bool WarnDuplicateInvoice { get; set; }
        PreferencesWarnForDuplicateOnSaleAction DuplicateSaleWarningType { get; set; }
        bool LinkBackorderToInvoice { get; set; }
        bool LinkBackorderToPO { get; set; }
        bool LinkQuoteToInvoice { get; set; }
        bool DeleteInvoiceQuote { get; set; }
        bool UseCreditLimitWarning { get; set; }
        PreferencesIfCreditLimitExceededOnSaleAction LimitCreditType { get; set; }
        string CreditLimitWarningPassword { get; set; }
        bool UseInventoryPrice { get; set; }
    }

    /// <summary>The service layer's account, with the values it had when read (Tracked...).</summary>
    public interface ISAPIAccount : IIntAccount
    {
        bool? TrackedIsHeader { get; }
        decimal? TrackedOpeningBalance { get; }
        SubAccountType? TrackedSubType { get; }
        Guid? UID { get; set; }
    }

    /// <summary>A value the business layer tracks: what it was when read, and what it is now.</summary>
    public interface ITrackedValue<T>
    {
        T OldValue { get; }
        T Value { get; set; }
    }

    public interface ISAPIJob : IJob
    {
        ITrackedValue<bool> TrackIsHeader { get; }
        ITrackedValue<decimal> TrackPercentComplete { get; }
        ITrackedValue<decimal> TrackSystemModifyPercentComplete { get; }
    }

    public interface ISAPICategory : ICategory
    {
        object Clone();
    }

    public interface ISAPIAccountIdentifierSequenceService : IService
    {
        string GetNextFormattedValue(VALNEVIK.Huxley.API.Core.IDataSession session, int accountId);
    }

    public interface ISAPIIdentifierSequenceService : IService
    {
        string IncrementAndReturnFormattedValue(IdentifierSequenceEventType eventType);
        void SetSequenceValue(IDataContext unitOfWork, IdentifierSequenceEventType eventType, string value);
        IEnumerable<KeyValuePair<IdentifierSequenceEventType, string>> GetCurrentSalesSequenceNumbers();
        IEnumerable<KeyValuePair<IdentifierSequenceEventType, string>> GetNextSalesSequenceNumbers();
    }

    public interface ISAPITagService : IService
    {
        IEnumerable<ITag> GetAllItems();
        void UpdateItems(IEnumerable<ITag> items);
    }

    public interface ISAPIItem : IItem { }

    public interface ISAPICard : IIntCard
    {
        bool UseSuppliedUid { get; set; }
    }

    // The service layer's cards of each type are its cards (the card container sets UseSuppliedUid on a new one of any type).
    public interface ISAPICustomer : ICustomer, ISAPICard { }
    public interface ISAPISupplier : ISupplier, ISAPICard { }
    public interface ISAPIEmployee : IEmployee, ISAPICard { }
    public interface ISAPIPersonal : IPersonal, ISAPICard { }
    /// <summary>A sale line with the activity it bills (time billing).</summary>
    public interface ISAPISaleLineProjection
    {
        IActivity Activity { get; set; }
    }
}
