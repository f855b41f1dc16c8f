/*
 * Serializable state for one historical sale event, with its card lookup, the next event id and a
 * financial edit flag whose setters are internal to this assembly.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container 
{
    [Serializable]
    public class HistoricalSaleContainer : IHistoricalSaleContainer
    {
        public ISaleEvent HistoricalSale { get; set; }

        public ICardLookup Card { get; set; }

        public string NextEventId { get; internal set; }

        public bool isFinanciallyEditable { get; internal set; }

    }
}
