/*
 * Business service contract over aged-analysis containers that adds a lookup of one card's aged
 * transactions.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IAgedTransactionsAnalysisContainerService : IObjectContainerBusinessService<IAgedTransactionsAnalysisContainer>
    {
        /// <summary>
        /// Finds the card by its id together with its CardType and ages its transactions as at
        /// asOfDate. The container comes back wrapped in a composite object.
        /// </summary>
        ICompositeObject<IAgedTransactionsAnalysisContainer> GetCardAgedTransactionsAnalysis(IEnumerable<IObjectSetVersion> objectSetVersions, int cardId, CardType cardType, DateTime asOfDate, bool isUseTransactionTerms);
    }
}
