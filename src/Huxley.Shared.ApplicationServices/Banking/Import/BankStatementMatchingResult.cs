namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
	/// <summary>
	/// This enum represents the results of bank statemeent line matching against transactions in the database.
	/// </summary>
	internal enum BankStatementMatchingResult
	{
		/// <summary>
		/// NoMatch is zero, so an unset result reads as no match.
		/// </summary>
		NoMatch = 0,
		MatchExact = 1,
		MatchPartial = 2
	}
}
