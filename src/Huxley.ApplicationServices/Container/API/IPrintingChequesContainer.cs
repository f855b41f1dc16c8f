/*
 * Declares the cheque printing container. It holds the cheques to list, a drill-down state map
 * keyed by int, and whether to save the form template under a name.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintingChequesContainer : IObjectContainer
    {
        IEnumerable<IPrintingChequeSummary> PrintingCheques { get; set; }
        Dictionary<int, bool> DrillDownStateList { get; set; }
        bool IsSaveFormTemplate { get; set; }
        string FormName { get; set; }
    }
}
