/*
 * Serializable container that holds a sale register summary list and the business-event states for
 * the same ids. The container service fills both lists.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.Core;
using VALNEVIK.Utilities.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SalesRegisterContainer : ISalesRegisterContainer
    {
        /// <summary>
        /// Set by the service; its ids are used to look up the state summaries below.
        /// </summary>
        public IEnumerable<ISaleRegisterSummary> SaleRegisters { get; set; }
        /// <summary>
        /// States matching SaleRegisters, fetched with one lookup by id after SaleRegisters is
        /// assigned.
        /// </summary>
        public IEnumerable<IBusinessEventStateSummary> SalesRegistersStateSummary { get; set; }
    }
}
