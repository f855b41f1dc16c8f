/*
 * A serializable holder for a selected supplier card and its purchase order and quote summaries.
 * It has plain get/set properties and no behaviour.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PurchasesCardInfo : IPurchasesCardInfo
    {
        public ISupplier SelectedCard { get; set; }

        public IEnumerable<IPurchaseRegisterSummary> OrderAndQuoteSummaries { get; set; }
    }
}
