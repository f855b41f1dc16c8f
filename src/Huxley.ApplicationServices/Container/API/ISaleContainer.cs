using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>What the sale screens (invoice, order, quote) share: the card chosen, the activity slips billed, the template being edited and the reset parameters of the next new sale.</summary>
    public interface ISaleContainer : IObjectContainer
    {
        object ResetParameters { get; set; }
        int? SelectedCardId { get; set; }
        bool IsInEditTemplateMode { get; set; }
        IEnumerable<IActivitySlipTransaction> ActivitySlipTransactions { get; set; }
        IEnumerable<IActivity> LineActivities { get; set; }
    }
}
