/*
 * Read-only item register data: the register rows plus the last current value and on-hand
 * quantity.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IItemRegisterContainer : IObjectContainer
    {
        decimal LastCurrentValue { get; }
        double LastOnHandQuantity { get; }
        IEnumerable<IItemRegisterSummary> ItemRegisterList { get; }
    }
}
