/*
 * Declares the print purchases container: the document action, email and print summaries of
 * purchase orders, the user's properties, a purchase type for each of the print and email lists,
 * and pending user property updates.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The purchases to print or email, and the user's choice of which kind of purchase each list shows.</summary>
    public interface IPrintPurchasesContainer : IObjectContainer
    {
        DocumentAction CurrentDocumentAction { get; set; }
        List<IPrintPurchasesEmailSummary> EmailSummaryForPurchaseOrders { get; set; }
        List<IPrintPurchasesSummary> PrintSummaryForPurchaseOrders { get; set; }
        IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }
        PurchaseType CurrentPrintPurchaseType { get; set; }
        PurchaseType CurrentEmailPurchaseType { get; set; }
        bool IsUpdateUserProperty { get; set; }
        /// <summary>
        /// Holds updates keyed by property name, paired with the IsUpdateUserProperty flag above.
        /// </summary>
        Dictionary<string, string> UserPropertyUpdateList { get; set; }
    }
}
