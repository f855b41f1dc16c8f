// Stand-in for the presentation layer's services (VALNEVIK.Huxley.Presentation.API).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationService : IService
    {
        IEnumerable<ICategorySummary> GetCategorySummary();
        IEnumerable<IAccountSummary> GetAccountSummary();
        bool AnyForeignCurrencyJournalTransactions();
        IEnumerable<IJobSummary> GetJobSummary();
        IEnumerable<ICommentSummary> GetCommentSummary();
        IEnumerable<IPaymentMethodSummary> GetPaymentMethodSummary();
        IEnumerable<IReferralSourceSummary> GetReferralSourceSummary();
        IEnumerable<IShippingMethodSummary> GetShippingMethodSummary();
    }

    public interface IPresentationPayrollService : IService
    {
        IEnumerable<IEmploymentClassificationSummary> GetEmploymentClassificationSummary();
        IEnumerable<ISuperannuationFundSummary> GetSuperannuationFundSummary();
    }

    public interface IPresentationInventoryService : IService
    {
        IEnumerable<IItemSummary> GetItemList(ItemType itemType, string itemDescription, string primarySupplier, string supplierItemNo);
    }

    public enum ItemType
    {
    }

    public interface IPresentationLookupService : IService
    {
        KeyValuePair<ulong, int> GetLatestRowVersion(SetType setType);
        IRowVersionSummary GetLatestRowVersionSummary(SetType setType, int maxRecordId);
        IEnumerable<ILookupKey> GetAllLookups(SetType setType, LookupRangeFilter rangeFilter);
        IEnumerable<ICardLookup> GetAllCardLookups();
    }

    public interface IPresentationPrintEmailService : IService
    {
        IEnumerable<IPrintingChequeSummary> GetPrintingChequeSummaries(int? accountId, string chequeFromId, string chequeToId, ChequeTypeFilter chequeTypeFilter, DateTime? fromDate, DateTime? toDate, bool selectUnprintedOnly);
    }

    public enum ChequeTypeFilter
    {
        All
    }

    public class LookupRangeFilter
    {
        public ulong MinRowVersion { get; set; }
    }
}
