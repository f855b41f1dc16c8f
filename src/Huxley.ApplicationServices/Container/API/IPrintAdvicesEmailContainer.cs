/*
 * Declares the advices container: the document action, both summary lists, the payment type filter
 * and current payment type, and the user's properties with a pending update by name and value.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The remittance advices to print or email, of bill payments, spend money or refunds, and the user's last choices.</summary>
    public interface IPrintAdvicesEmailContainer : IObjectContainer
    {
        DocumentAction PrintingDocumentAction { get; set; }
        List<IPrintAdvicesEmailSummary> PrintAdvicesEmail { get; set; }
        List<IPrintAdvicesSummary> PrintAdvicesSummary { get; set; }
        PrintAdvicesEmailPaymentTypeFilter PrintAdvicesEmailPaymentTypeFilter { get; set; }
        Dictionary<string, string> UserPropertyStringList { get; set; }
        IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }
        /// <summary>
        /// The flag, name and value below describe a single user property update.
        /// </summary>
        bool IsUpdateUserProperty { get; set; }
        string CurrentUserPropertyName { get; set; }
        string CurrentUserPropertyValue { get; set; }
        int CurrentPaymentType { get; set; }
    }
}
