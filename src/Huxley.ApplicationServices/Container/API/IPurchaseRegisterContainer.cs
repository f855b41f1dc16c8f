/*
 * Declares the register's container as three settable sequences: purchase register summaries,
 * return summaries of the same summary type, and business event state summaries.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The purchase register: orders, quotes and bills, and the supplier returns.</summary>
    public interface IPurchaseRegisterContainer : IObjectContainer
    {
        IEnumerable<IPurchaseRegisterSummary> PurchaseRegisters { get; set; }
        IEnumerable<IPurchaseRegisterSummary> PurchaseReturnsSummary { get; set; }
        IEnumerable<IBusinessEventStateSummary> PurchaseRegistersStateSummary { get; set; }
    }
}
