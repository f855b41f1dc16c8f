/*
 * Serializable holder for the item summaries returned by an item list request. ItemList is null
 * until the service sets it.
 */
#region using

using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System.Collections.Generic;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

#endregion
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ItemListContainer : IItemListContainer
    {
        #region IItemListContainer Members
        public IEnumerable< IItemSummary > ItemList
        { get; set; }

        #endregion
    }
}
