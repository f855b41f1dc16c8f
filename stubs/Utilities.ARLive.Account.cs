// Stand-in for the product's account utilities (VALNEVIK.Huxley.Utilities.ARLive.Account): account numbers as the company file writes
// them, a type digit, a dash and four digits (1-1100), and the length of an alphanumeric account identifier.
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.Utilities.ARLive.Account
{
    public static class AccountUtility
    {
        private static readonly Regex AccountNumber = new Regex(@"^(\d)-?(\d{4})$");

        public static bool IsValidAccountNumber(string accountNumber)
        {
            return accountNumber != null && AccountNumber.IsMatch(accountNumber);
        }

        /// <summary>The account number with its dash (1-1100), from one written with or without it; null when it is no account number.</summary>
        public static string GetFormattedAccountNumber(string accountNumber)
        {
            var match = accountNumber == null ? Match.Empty : AccountNumber.Match(accountNumber);
            return match.Success ? match.Groups[1].Value + "-" + match.Groups[2].Value : null;
        }

        /// <summary>A numeric account identifier written as the company file writes it (1-1100); any other as given.</summary>
        public static string NormalizeNonAlphaAccountIdentifier(string identifier)
        {
            return GetFormattedAccountNumber(identifier) ?? identifier;
        }

        public static bool VerifyAlphaAccountIdentifierLength(string identifier)
        {
            return !string.IsNullOrEmpty(identifier) && identifier.Length <= 10;
        }
    }
}
