using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Serializable wrapper for the pair of cards to combine. The service rejects it when CardPair
	/// is null.
	/// </summary>
	[System.Serializable]
	public class CombinedCardsContainer : ICombinedCardsContainer, Huxley.API.Core.IObjectContainer
	{
		#region Implementation of ICombinedCardsContainer

		/// <summary>
		/// Card Pair to combine
		/// </summary>
		public ICardPair CardPair { get; set; }
		#endregion
	}
}
