/*
 * Base of the sale, sale order and sale quote containers: reset parameters held as object, the
 * selected card id, template edit mode, activity slip data, the multi-location flag and form
 * layouts. SelectedCardId is nullable, so it reads null until set.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SaleContainer : ISaleContainer
    {
        public object ResetParameters { get; set; }
        public int? SelectedCardId { get; set; }
        public bool IsInEditTemplateMode { get; set; }
        public IEnumerable<IActivitySlipTransaction> ActivitySlipTransactions { get; set; }
        public IEnumerable<IActivity> LineActivities { get; set; }
        public bool IsMultiLocationExists { get; set; }
        public IDictionary<string, string> UserPropertyString { get; set; }
    }
}
