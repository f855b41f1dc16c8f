/*
 * Declares the pay liabilities container: the liability event, its summary list, validation rule
 * descriptors, the card, account balance, next event id and row list. Every member is settable
 * here, unlike the read-only flags of the bill payment container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayLiabilitiesContainer : IObjectContainer
    {
        IPayLiabilityEvent PayLiabilityEvent { get; set; }
        IList<IPayLiabilitySummary> PayLiabilitySummaryList { get; set; }
        IList<IBusinessRuleDescriptor> EventValidationRule { get; set; }
        bool IsFinanciallyEditable { get; set; }
        ICard CardEntity { get; set; }
        IAccountBalance AccountBalance { get; set; }
        string NextEventId { get; set; }
        IEnumerable<PayLiabilitiesContainerRow> RowList { get; set; }
    }
}
