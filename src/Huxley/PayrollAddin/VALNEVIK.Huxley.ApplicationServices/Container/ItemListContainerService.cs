/*
 * Serves item lists for the caller's criteria. GetItemListContainer takes the base composite and
 * passes item type, description, primary supplier and supplier item number to the inventory
 * presentation service. It stores the result on the container and returns the same composite.
 * Items load on this call rather than during setup.
 */
#region Using Statements
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ServiceModel;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType( typeof( IItemListContainerService ), ProductCode.Unknown, ComplianceRegion.Global )]
    [EndpointContract( typeof( IItemListContainerService ) )]
    public class ItemListContainerService : ObjectContainerBusinessServiceBase< ItemListContainer, IItemListContainer >, IItemListContainerService
    {
        #region Service Accessor        
        private IPresentationInventoryService GetPresentationInventoryService()
        {
            return CreateService< IPresentationInventoryService >();
        }
        #endregion

        #region Construction
        public ItemListContainerService( ICompanyFile cf )
            : base( cf )
        {
        }
        #endregion

        /// <summary>
        /// Get Item List Container data
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="itemDescription"></param>
        /// <param name="primarySupplier"></param>
        /// <param name="supplierItemNo"></param>
        /// <returns></returns>
        public ICompositeObject< IItemListContainer > GetItemListContainer( ItemType itemType, string itemDescription, string primarySupplier, string supplierItemNo )
        {
            var composite = GetCompositeObject();
            // Returns null rather than throwing when no composite is available.
            if( composite == null )
                return null;

            // The as cast also yields null for a container of another type, so callers must handle
            // a null return in both cases.
            var container = composite.ObjectContainer as ItemListContainer;
            if( container == null )
                return null;

            var presentationService = GetPresentationInventoryService();
            // ItemList is replaced on each call, so the results of an earlier request are dropped.
            container.ItemList = presentationService.GetItemList( itemType, itemDescription, primarySupplier, supplierItemNo );

            return composite;
        }

    }
}
