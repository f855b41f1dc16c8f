/*
 * Prepares count inventory data for the client. After the base setup it loads two lookup sets,
 * then the current count inventory summaries from the presentation inventory service. The
 * inventory service is created on first use and kept for the life of this instance. Before
 * processing, a container whose summary list is null is rejected with an ArgumentException.
 */
using System;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ICountInventoryContainerService), ProductCode.Any, ComplianceRegion.Any)]
    [EndpointContract(typeof (ICountInventoryContainerService))]
    public class CountInventoryContainerService :
        ObjectContainerBusinessServiceBase<CountInventoryContainer, ICountInventoryContainer>,
        ICountInventoryContainerService
    {
        private IPresentationInventoryService _inventoryService;

        public CountInventoryContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Creates the presentation inventory service on the first read; every later read returns
        /// that same instance.
        /// </summary>
        private IPresentationInventoryService InventoryService
        {
            get
            {
                if (_inventoryService == null)
                {
                    _inventoryService = CreateService<IPresentationInventoryService>();
                }

                return _inventoryService;
            }
        }

        /// <summary>
        /// Runs ahead of processing; only a null list is rejected, and an empty list passes.
        /// </summary>
        protected override void PreValidateContainer(ICountInventoryContainer container)
        {
            if (container.CountInventorySummary == null)
            {
                throw new ArgumentException("You must provide CountInventorySummary list to process", "container");
            }
        }

        protected override void SetupCompositeObject(CompositeObjectBase<CountInventoryContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // the following settings are used by count inventory workflow
            // need to non 0 / non null to allow write actions
            // get default revenue account name using
            //       1)account type  
            //       2)default account type
            SetLookupValues(composite, SetType.AccountClass);
            SetLookupValues(composite, SetType.AccountCreditCategory);


            // Summaries are fetched after the lookups and replace any list already on the
            // container.
            composite.ObjectContainer.CountInventorySummary = InventoryService.GetCountInventorySummary();
        }
    }
}
