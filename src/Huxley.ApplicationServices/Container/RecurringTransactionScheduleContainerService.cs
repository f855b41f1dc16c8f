/*
 * Routes recurring-transaction container work to one of ten per-transaction-type template
 * container services, so callers use a single endpoint for transfers, cash payments and receipts,
 * sales, sale and purchase quotes, orders, purchase bills and general accounting events.
 * Processing picks the service from the container's runtime interface. Fetching and creating
 * composite objects pick it from a RecurringTransactionContainerType value. Each per-type service
 * is created on first use through CreateService and then kept in a private field for the life of
 * this instance.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data.Query;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Extensions;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered as the IRecurringTransactionScheduleContainerService implementation for the FC
    /// product code and the AU compliance region, and exposed as an endpoint under the same
    /// contract.
    /// </summary>
    [RegisterProfiledType(typeof(IRecurringTransactionScheduleContainerService), ProductCode.FC, ComplianceRegion.AU)]
    [EndpointContract(typeof(IRecurringTransactionScheduleContainerService))]
    public class RecurringTransactionScheduleContainerService :
        ObjectContainerBusinessServiceBase<RecurringTransactionScheduleContainer<IAggregateRoot, IAggregateRoot, ICreateFromTemplateAction, ICreateFromTemplateAction>,
            API.IRecurringTransactionScheduleContainerBase>, API.IRecurringTransactionScheduleContainerService
    {
        /// <summary>
        /// Backing fields for the lazily created per-type services below. Each stays null until its
        /// property is first read, so other code in this class should go through the properties
        /// rather than read these fields directly.
        /// </summary>
        TransferMoneyTemplateContainerService _transferMoneyTemplateContainerService;
        CashPaymentTemplateContainerService _cashPaymentTemplateContainerService;
        CashReceiptTemplateContainerService _cashReceiptTemplateContainerService;
        SaleQuoteTemplateContainerService _saleQuoteTemplateContainerService;
        SaleEventTemplateContainerService _saleEventTemplateContainerService;
        GeneralAccountingEventTemplateContainerService _generalAccountEventTemplateContainerService;
        PurchaseOrderTemplateContainerService _purchaseOrderTemplateContainerService;
        SaleOrderTemplateContainerService _saleOrderTemplateContainerService;
        PurchaseQuoteTemplateContainerService _purchaseQuoteTemplateContainerService;
        PurchaseBillTemplateContainerService _purchaseBillTemplateContainerService;

        /// <summary>
        /// Only passes the company file to the base class. No per-type service is built here; each
        /// is created when first requested, so types that are never used cost nothing.
        /// </summary>
        public RecurringTransactionScheduleContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #region Evil

        /// <summary>
        /// Tests the container's runtime type against each template container interface in turn and
        /// hands it, cast to the matching interface, to that type's service. The service's
        /// ProcessContainer fills result through its out parameter. The first matching test wins,
        /// so if a container class implements more than one of these interfaces, the earlier branch
        /// decides which service processes it.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IRecurringTransactionScheduleContainerBase container, bool ignoreWarnings)
        {
            // Starts empty so that a container matching no branch still returns an empty list;
            // every branch overwrites this value through out.
            IEnumerable<IValidationResult> result = Enumerable.Empty<IValidationResult>();

            if (container is ITransferMoneyTemplateContainer)
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                TransferMoneyTemplateContainerService.ProcessContainer(((ITransferMoneyTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is ICashPaymentTemplateContainer)
            {
                CashPaymentTemplateContainerService.ProcessContainer(((ICashPaymentTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is ICashReceiptTemplateContainer)
            {
                CashReceiptTemplateContainerService.ProcessContainer(((ICashReceiptTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is ISaleQuoteTemplateContainer)
            {
                SaleQuoteTemplateContainerService.ProcessContainer(((ISaleQuoteTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is ISaleEventTemplateContainer)
            {
                SaleEventTemplateContainerService.ProcessContainer(((ISaleEventTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is IGeneralAccountingEventTemplateContainer)
            {
                GeneralAccountEventTemplateContainerService.ProcessContainer(((IGeneralAccountingEventTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is IPurchaseOrderTemplateContainer)
            {
                PurchaseOrderTemplateContainerService.ProcessContainer(((IPurchaseOrderTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is ISaleOrderTemplateContainer)
            {
                SaleOrderTemplateContainerService.ProcessContainer(((ISaleOrderTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is IPurchaseQuoteTemplateContainer)
            {
                PurchaseQuoteTemplateContainerService.ProcessContainer(((IPurchaseQuoteTemplateContainer)container), ignoreWarnings, out result, session, context);
            }
            else if (container is IPurchaseBillTemplateContainer)
            {
                // Last check. A container that matches none of the ten interfaces falls through
                // with result still empty, and no error is raised here.
                PurchaseBillTemplateContainerService.ProcessContainer(((IPurchaseBillTemplateContainer)container), ignoreWarnings, out result, session, context);
            }

            // ToList enumerates the validation results inside this call, so any deferred work in a
            // sequence returned by a per-type service runs now rather than when the caller
            // enumerates it.
            return result.ToList();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each service property follows the same pattern: return the cached instance if there is
        /// one, otherwise ask CreateService for the interface, cast it to the concrete class and
        /// store it. The as cast yields null when CreateService returns a different implementation;
        /// the field then stays null, and the next read calls CreateService again.
        /// </summary>
        private TransferMoneyTemplateContainerService TransferMoneyTemplateContainerService
        {
            get
            {
                return _transferMoneyTemplateContainerService ??
                    (_transferMoneyTemplateContainerService =
                        CreateService<ITransferMoneyTemplateContainerService>() as TransferMoneyTemplateContainerService);
            }
        }

        private CashPaymentTemplateContainerService CashPaymentTemplateContainerService
        {
            get
            {
                return _cashPaymentTemplateContainerService ??
                    (_cashPaymentTemplateContainerService =
                        CreateService<ICashPaymentTemplateContainerService>() as CashPaymentTemplateContainerService);
            }
        }

        private CashReceiptTemplateContainerService CashReceiptTemplateContainerService
        {
            get
            {
                return _cashReceiptTemplateContainerService ??
                    (_cashReceiptTemplateContainerService =
                        CreateService<ICashReceiptTemplateContainerService>() as CashReceiptTemplateContainerService);
            }
        }

        private SaleQuoteTemplateContainerService SaleQuoteTemplateContainerService
        {
            get
            {
                return _saleQuoteTemplateContainerService ??
                    (_saleQuoteTemplateContainerService =
                        CreateService<ISaleQuoteTemplateContainerService>() as SaleQuoteTemplateContainerService);
            }
        }

        private SaleEventTemplateContainerService SaleEventTemplateContainerService
        {
            get
            {
                return _saleEventTemplateContainerService ??
                    (_saleEventTemplateContainerService =
                        CreateService<ISaleEventTemplateContainerService>() as SaleEventTemplateContainerService);
            }
        }

        /// <summary>
        /// Serves the GeneralAccountingEvent cases. The property and its field use the shorter
        /// GeneralAccountEvent spelling, so search for both spellings when tracing this type.
        /// </summary>
        private GeneralAccountingEventTemplateContainerService GeneralAccountEventTemplateContainerService
        {
            get
            {
                return _generalAccountEventTemplateContainerService ??
                    (_generalAccountEventTemplateContainerService =
                        CreateService<IGeneralAccountingEventTemplateContainerService>() as GeneralAccountingEventTemplateContainerService);
            }
        }

        private PurchaseOrderTemplateContainerService PurchaseOrderTemplateContainerService
        {
            get
            {
                return _purchaseOrderTemplateContainerService ??
                    (_purchaseOrderTemplateContainerService =
                        CreateService<IPurchaseOrderTemplateContainerService>() as PurchaseOrderTemplateContainerService);
            }
        }

        private SaleOrderTemplateContainerService SaleOrderTemplateContainerService
        {
            get
            {
                return _saleOrderTemplateContainerService ??
                    (_saleOrderTemplateContainerService =
                        CreateService<ISaleOrderTemplateContainerService>() as SaleOrderTemplateContainerService);
            }
        }

        private PurchaseQuoteTemplateContainerService PurchaseQuoteTemplateContainerService
        {
            get
            {
                return _purchaseQuoteTemplateContainerService ??
                    (_purchaseQuoteTemplateContainerService =
                        CreateService<IPurchaseQuoteTemplateContainerService>() as PurchaseQuoteTemplateContainerService);
            }
        }

        private PurchaseBillTemplateContainerService PurchaseBillTemplateContainerService
        {
            get
            {
                return _purchaseBillTemplateContainerService ??
                    (_purchaseBillTemplateContainerService =
                        CreateService<IPurchaseBillTemplateContainerService>() as PurchaseBillTemplateContainerService);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads an existing template container by id through the service chosen by containerType
        /// and returns it as the shared base container interface. The switch and PerformProcessing
        /// must be kept in step by hand when a transaction type is added.
        /// </summary>
        public ICompositeObject<IRecurringTransactionScheduleContainerBase> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, RecurringTransactionContainerType containerType)
        {
            switch (containerType)
            {
                case RecurringTransactionContainerType.TransferMoney:
                    return TransferMoneyTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.CashPayment:
                    return CashPaymentTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.CashReceipt:
                    return CashReceiptTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.SaleQuote:
                    return SaleQuoteTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                // Sale, not a SaleEvent member, selects the sale-event service. For example,
                // containerType Sale with id 7 becomes
                // SaleEventTemplateContainerService.GetCompositeObjectById(objectSetVersions, 7).
                case RecurringTransactionContainerType.Sale:
                    return SaleEventTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.GeneralAccountingEvent:
                    return GeneralAccountEventTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.PurchaseOrder:
                    return PurchaseOrderTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.SaleOrder:
                    return SaleOrderTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.PurchaseQuote:
                    return PurchaseQuoteTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                case RecurringTransactionContainerType.PurchaseBill:
                    return PurchaseBillTemplateContainerService.GetCompositeObjectById(objectSetVersions, id);
                default:
                    // Any type not listed falls back to the two-argument GetCompositeObjectById on
                    // this object. Overload resolution picks that overload, not this
                    // three-argument method, so the default case does not recurse.
                    return GetCompositeObjectById(objectSetVersions, id);
            }
        }

        /// <summary>
        /// Builds a fresh, unsaved container for the given type through the matching per-type
        /// service. It uses the same type-to-service mapping as GetCompositeObjectById, including
        /// Sale going to the sale-event service.
        /// </summary>
        public ICompositeObject<IRecurringTransactionScheduleContainerBase> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, RecurringTransactionContainerType containerType)
        {
            switch (containerType)
            {
                case RecurringTransactionContainerType.TransferMoney:
                    return TransferMoneyTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.CashPayment:
                    return CashPaymentTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.CashReceipt:
                    return CashReceiptTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.SaleQuote:
                    return SaleQuoteTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.Sale:
                    return SaleEventTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.GeneralAccountingEvent:
                    return GeneralAccountEventTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.PurchaseOrder:
                    return PurchaseOrderTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.SaleOrder:
                    return SaleOrderTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.PurchaseQuote:
                    return PurchaseQuoteTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                case RecurringTransactionContainerType.PurchaseBill:
                    return PurchaseBillTemplateContainerService.GetCompositeObjectNewContainer(objectSetVersions);
                default:
                    // Types not listed fall back to the one-argument overload on this object
                    // rather than to this method, so there is no recursion here either.
                    return GetCompositeObjectNewContainer(objectSetVersions);
            }
        }


        #endregion
    }
}
