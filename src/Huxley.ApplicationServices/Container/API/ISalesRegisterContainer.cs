/*
 * Holds the sales register summaries and the state summaries of the business events they list.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesRegisterContainer : IObjectContainer
    {
        IEnumerable<ISaleRegisterSummary> SaleRegisters { get; set; }
        IEnumerable<IBusinessEventStateSummary> SalesRegistersStateSummary { get; set; }
    }
}
