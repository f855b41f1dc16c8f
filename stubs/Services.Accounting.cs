// Stand-in for the product's accounting services (VALNEVIK.Huxley.Services.Accounting): the purchase event's process result that the new stack
// answers, and the inventory life-cycle visitor of the business layer, whose rules are not rebuilt (it leaves the orders and items received as they are).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.Services.Accounting.EventManagement
{
    public class CashPaymentService
    {
        /// <summary>What saving a spend money in the new stack gave it: its ids, number and the validation results.</summary>
        public class SpendMoneyProcessReturn
        {
            public Guid? UpdatedCashPaymentUid { get; set; }
            public int? UpdatedCashPaymentId { get; set; }
            public string LastCreatedEventId { get; set; }
            public Guid? LifecycleUID { get; set; }
            public IEnumerable<IValidationResult> ValidationResults { get; set; }
        }
    }

    public class GeneralAccountingService
    {
        /// <summary>What recording (or deleting) general journals in the new stack gave them: their ids and the validation results.</summary>
        public class GeneralAccoutingEventProcessReturn
        {
            public int? UpdatedRecordJournalId { get; set; }
            public IEnumerable<int> UpdatedRecordJournalIds { get; set; }
            public IEnumerable<IValidationResult> ValidationResults { get; set; }
        }
    }

    public class CashReceiptService
    {
        /// <summary>What saving a receive money in the new stack gave it: its id, number and the validation results.</summary>
        public class ReceiveMoneyProcessReturn
        {
            public int? UpdatedCashReceiptId { get; set; }
            public string LastCreatedEventId { get; set; }
            public IEnumerable<IValidationResult> ValidationResults { get; set; }
        }
    }

    public class SaleEventService
    {
        /// <summary>What saving a sale in the new stack gave it: its ids and number.</summary>
        public class SaleEventProcessReturn
        {
            public int SavedSaleId { get; set; }
            public int? SavedCardId { get; set; }
            public string SavedEventId { get; set; }
            public Guid? SavedUid { get; set; }
        }
    }

    public class PurchaseEventService
    {
        /// <summary>What saving a bill in the new stack gave it: its ids and number.</summary>
        public class PurchaseEventProcessReturn
        {
            public string SavedEventId { get; set; }
            public int? SavedCardId { get; set; }
            public int SavedPurchaseId { get; set; }
            public Guid? SavedLifecycleUid { get; set; }
            public Guid? SavedUid { get; set; }
        }
    }
}

namespace VALNEVIK.Huxley.Services.Accounting.AccountingServices
{
    public class InventoryPurchaseEventLifeCycleVisitor
    {
        public InventoryPurchaseEventLifeCycleVisitor(ICompanyFile companyFile)
        {
        }

        public void ReversePurchaseOrderAndReceiveItemEvent(IDataContext session, IPurchaseEvent purchaseEvent)
        {
        }
    }
}
