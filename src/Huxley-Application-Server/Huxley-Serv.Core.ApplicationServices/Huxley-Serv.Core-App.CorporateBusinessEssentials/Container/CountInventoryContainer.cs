/*
 * Serializable data carrier for the count inventory summaries that CountInventoryContainerService
 * fills during setup and checks before processing.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CountInventoryContainer : ICountInventoryContainer
    {
        public IEnumerable<ICountInventorySummary> CountInventorySummary { get; set; }
    }
}
