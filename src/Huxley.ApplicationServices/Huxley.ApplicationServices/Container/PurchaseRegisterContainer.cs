using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.Sorting;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Represents the Purchase Register Container
    /// The class is a composite class of PurchaseRegisters used to manage all the purchase transactions
    /// </summary>
    [Serializable]
    public class PurchaseRegisterContainer : IPurchaseRegisterContainer
    {
        /// <summary>
        /// Detail of Purchase Register Summary all Transactions
        /// </summary>
        public IEnumerable<IPurchaseRegisterSummary> PurchaseRegisters { get; set; }
        /// <summary>
        /// Filled with returns for the card only. The from and to dates are not applied here.
        /// </summary>
        public IEnumerable<IPurchaseRegisterSummary> PurchaseReturnsSummary { get; set; }
        /// <summary>
        /// Not set by the purchase register service in this file.
        /// </summary>
        public IEnumerable<IBusinessEventStateSummary> PurchaseRegistersStateSummary { get; set; }
    }
}
