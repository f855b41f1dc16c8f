/*
 * Builds the read-only composite object behind an inventory item register view. Setup attaches the
 * item transaction type lookups. GetItemRegisterList then loads the composite for the given object
 * set versions and fills its container with register rows between fromDate and toDate from the
 * presentation inventory service. When an item id is supplied, it also adds that item's current
 * value and on-hand quantity as at toDate.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;

    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.ApplicationServices.Core;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.Presentation.API;
    using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
    using VALNEVIK.Huxley.ServiceModel;

    // business layer service for ItemRegisterContainers
    [RegisterProfiledType(typeof(IItemRegisterContainerService), ProductCode.Payroll, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IItemRegisterContainerService))]
    public class ItemRegisterContainerService : ObjectContainerServiceBase<ItemRegisterContainer, IItemRegisterContainer>, IItemRegisterContainerService
    {
        public ItemRegisterContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Runs while the base class builds the composite, so the transaction type lookup set is
        /// ready before any register data is added.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<ItemRegisterContainer> composite)
        {
            this.SetLookupValues(composite, SetType.HuxInvItemTransactionType);
        }

        public ICompositeObject<IItemRegisterContainer> GetItemRegisterList(
            IEnumerable<IObjectSetVersion> objectSetVersions,
            DateTime currentDate,
            DateTime fromDate,
            DateTime toDate,
            int? itemId)
        {
            var composite = this.GetCompositeObject(objectSetVersions);
            // A missing composite is passed on as null; a container of another type returns the
            // composite without register data.
            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as ItemRegisterContainer;
            if (container == null)
            {
                return composite;
            }

            var itemService = this.CreateService<IPresentationInventoryService>();
            container.ItemRegisterList = itemService.GetItemRegisterItemList(fromDate, toDate, itemId);
            // Closing figures only make sense for one item, so they are left at their defaults (0)
            // when itemId is null.
            if (itemId.HasValue)
            {
                container.LastCurrentValue = itemService.GetCurrentValueOfLastSelectedDate(toDate, (int)itemId);
                container.LastOnHandQuantity = itemService.GetOnHandOfLastSelectedDate(toDate, (int)itemId);
            }

            return composite;
        }
    }

    /// <summary>
    /// The setters are internal, so only this assembly fills the container; callers just read the
    /// register rows and closing figures.
    /// </summary>
    [Serializable]
    public class ItemRegisterContainer : IItemRegisterContainer
    {
        public decimal LastCurrentValue { get; internal set; }
        public double LastOnHandQuantity { get; internal set; }
        public IEnumerable<IItemRegisterSummary> ItemRegisterList { get; internal set; }
    }
}
