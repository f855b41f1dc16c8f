using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The invoices, orders and quotes to print or email, with the sale type last chosen for each and the user's properties.</summary>
    public interface IPrintInvoicesContainer : IObjectContainer
    {
        IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }
        List<IPrintInvoicesEmailSummary> EmailSummaryForInvoicesList { get; set; }
        List<IPrintInvoicesSummary> PrintInvoicesSummaryList { get; set; }
        int CurrentSalesTypesDetailed { get; set; }
        int CurrentSalesTypes { get; set; }
        DocumentAction PrintingDocumentAction { get; set; }
        bool IsUpdateUserProperty { get; set; }
        string CurrentUserPropertyName { get; set; }
        string CurrentUserPropertyValue { get; set; }
    }
}
