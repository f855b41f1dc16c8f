namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
	/// <summary>
	/// This enum represents the rule to use when matching bank statement entries to imported transactions.
	/// </summary>
	internal enum MatchingRule
	{
		/// <summary>
		/// Values run explicitly from zero to two, and MatchOnAmountReference is the default.
		/// </summary>
		MatchOnAmountReference = 0,
		MatchOnAmountDate = 1,
		MatchOnAmount = 2
	}
}
