/*
 * Holds a historical sale event with its card lookup; the next event id and editable flag are
 * read-only here.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IHistoricalSaleContainer : IObjectContainer
    {
        ISaleEvent HistoricalSale { get; set; }
        ICardLookup Card { get; set; }
        string NextEventId { get; }
        bool isFinanciallyEditable { get; }
    }
}
