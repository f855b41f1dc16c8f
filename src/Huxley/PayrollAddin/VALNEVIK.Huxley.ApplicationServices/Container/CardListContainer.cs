#region using

using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

#endregion
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Cards is empty, never null, until ResetCardList is called.
    /// </summary>
    [Serializable]
    public class CardListContainer : ICardListContainer
    {
        #region Member Variables
        private readonly List<ICardSummary> _cardList = new List<ICardSummary>();
        #endregion

        #region ICardListContainer Members

        /// <summary>
        /// Gets this container's card list.
        /// </summary>
        public IEnumerable< ICardSummary > Cards
        {
            get
            {
                // Returns the backing list itself, so a holder sees later ResetCardList changes.
                return _cardList;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the card list using a new list of CardSummary objects.
        /// </summary>
        /// <param name="list">The list of cardSummary objects to use to replace the current card list.</param>
        public void ResetCardList( IEnumerable< ICardSummary > list )
        {
            // Replaces rather than appends: clearing first leaves exactly the given cards,
            // duplicates included.
            _cardList.Clear();
            _cardList.AddRange( list );
        }

        #endregion
    }
}
