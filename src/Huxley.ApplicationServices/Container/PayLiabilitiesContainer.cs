using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>The pay liabilities screen: the pay liability event, what is owing and the rows the user chose to pay.</summary>
    [Serializable]
    public class PayLiabilitiesContainer : IPayLiabilitiesContainer
    {
        public IPayLiabilityEvent PayLiabilityEvent { get; set; }
        public IList<IPayLiabilitySummary> PayLiabilitySummaryList { get; set; }
        public IList<IBusinessRuleDescriptor> EventValidationRule { get; set; }
        public bool IsFinanciallyEditable { get; set; }
        public ICard CardEntity { get; set; }
        public IAccountBalance AccountBalance { get; set; }
        public string NextEventId { get; set; }
        public IEnumerable<PayLiabilitiesContainerRow> RowList { get; set; }
    }
}
