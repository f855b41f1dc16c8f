namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
	/// <summary>
	/// Each constant is the single-character QIF code that starts a field line within a transaction
	/// entry.
	/// </summary>
	internal static class NonInvestmentAccountFields
	{
		public const string DATE = "D";			// Date
		public const string AMOUNT = "T";		// Transaction amount
		public const string CLEARED_STATUS = "C";	// Cleared status
		public const string NUMBER = "N";		// Number (check or reference number)
		public const string PAYEE = "P";		// Payee	
		public const string MEMO = "M";			// Memo	
		public const string ADDRESS = "A";		// Address	(up to 5 lines; 6th line is an optional message)
		public const string CATEGORY = "L";		// Category (or Transfer/Class)
		/// <summary>
		/// S, E and $ repeat once per split within a single entry.
		/// </summary>
		public const string SPLIT_CATEGORY	= "S";	// Split Category
		public const string SPLIT_MEMO = "E";		// Split Memo
		public const string SPLIT_AMOUNT = "$";		// Split Amount
		public const string END_OF_ENTRY = "^";		// End of entry
	}
}
