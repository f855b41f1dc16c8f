/*
 * Resolves an account in a company file from identifier text. The two-argument GetAccount reads
 * the company's alphanumeric-identifier preference and passes it to the three-argument overload.
 * When that preference is off, the text must match the pattern, and a five-character match gets a
 * hyphen after its first digit before the account service is queried. When it is on, the text goes
 * to the service unchanged.
 */
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
	public class AccountLookupHelper
	{
		// We ignore all 7xxx, 0xxx and 9xxx accounts
		public const string AccountIdentifierRegexPattern = @"^[12345689][-]?[\d]{4}$";

		public static IAccount GetAccount(ICompanyFile companyFile, string formattedAccountNumber)
		{
			return GetAccount(companyFile, formattedAccountNumber, UsingAlphaAccountIdentifierFlag(companyFile));
		}

		public static IAccount GetAccount(ICompanyFile companyFile, string formattedAccountNumber, bool useAlphaAccountIdentifier)
		{
			string preparedAccountNumber = formattedAccountNumber;

			if (!useAlphaAccountIdentifier)
			{
				if (IsValidAccountIdentifier(formattedAccountNumber))
				{
					// A five-character match such as "12000" becomes "1-2000", while "1-2000" is
					// already six characters and passes as is.
					preparedAccountNumber = formattedAccountNumber.Length == 5 ? formattedAccountNumber.Insert(1, "-") : formattedAccountNumber;
				}
				else
				{
					// Text that fails the pattern, including null, yields null without querying
					// the account service.
					return null;
				}
			}

			var accountService = companyFile.Application.CreateService<IAccountService>(companyFile);
			return accountService.GetAccountByIdentifier(preparedAccountNumber);
		}

		/// <summary>This exists for testing purposes. Tests can feed in a predetermined value and not have to use a database for fetching a value.</summary>
		internal static bool UsingAlphaAccountIdentifierFlag(ICompanyFile companyFile)
		{
			var companyService = companyFile.Application.CreateService<ICompanyPreferencesService>(companyFile);
			var prefs = companyService.GetPreferences();
			// The returned preferences object must implement IIntCompanyPreferences, or this cast
			// throws.
			return ((IIntCompanyPreferences)prefs).UseAlphaAccountIdentifier;
		}

		internal static bool IsValidAccountIdentifier(string formattedAccountNumber)
		{
			if (formattedAccountNumber == null)
			{
				return false;
			}

			// The pattern accepts one leading digit from 1–6, 8 or 9, an optional hyphen, then
			// exactly four digits: "41100" and "4-1100" match, while "71100" and "01100" do not.
			var regex = new Regex(AccountIdentifierRegexPattern);
			return regex.Match(formattedAccountNumber).Success;
		}
	}
}
