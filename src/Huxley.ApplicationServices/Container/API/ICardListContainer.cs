/*
 * Exposes a read-only sequence of card summaries; with no setter, callers cannot replace the
 * sequence.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICardListContainer : IObjectContainer
    {
        IEnumerable<ICardSummary> Cards { get; }
    }
}
