namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using System.Collections.Generic;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;
	using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

	/// <summary>
	/// This is the implementation of the service contract interface.
	/// </summary>
	[Serializable]
	public class BankFeedsFindTransactionContainer : IBankFeedsFindTransactionContainer
	{
		/// <summary>
		/// Gets or sets the unreconciled journal lines list.
		/// </summary>
		/// <value>The unreconciled journal lines list.</value>
		public IEnumerable<IBankFeedsFindTransactionJournalLineSummary> UnreconciledJournalLinesList { get; set; }
	}
}
