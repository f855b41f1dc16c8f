/*
 * Creates general-ledger accounts from a formatted account number and a name. The number is
 * checked first for presence and then against ACCOUNTFORMAT, and a failure throws a fatal
 * validation error on the Identifier property. The leading type digit is then read back out with
 * the same pattern, converted to AccountType and mapped to a sub-type. The new account also gets
 * the default tax code when one exists.
 */
using System;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.Collections;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
	[RegisterProfiledType(typeof(IEasyAddAccountService), ProductCode.Core)]
	[EndpointContract(typeof(IEasyAddAccountService))]
	public class EasyAddAccountService : BaseEasyAddService<IAccountService, IAccount>, IEasyAddAccountService
    {
        /// <summary>
        /// Requires a leading digit of 1 to 6, 8 or 9, an optional hyphen, then one to four digits.
        /// For example, in "4-1000" the Type group is "4" and the Number group is "1000".
        /// </summary>
        private const string ACCOUNTFORMAT = @"^(?<Type>[1-68-9]{1})[-]?(?<Number>\d{1,4})";

		public EasyAddAccountService(ICompanyFile companyFile) : base(companyFile)
		{
		}

		public IAccount InsertNewAccount(string formattedaAccountNumber, string accountName)
		{
			var account = GetNewItem(formattedaAccountNumber, accountName);
            return Insert(account);
        }

		public IAccount GetNewItem(string formatteddAccountNumber, string accountName)
		{
			ValidateAccount(formatteddAccountNumber);
			return CreateNewAccount(formatteddAccountNumber, accountName);
		}

		public void ValidateAccount(string formattedAccountNumber)
		{
		    // The empty check runs first, so a null number is rejected before Regex.IsMatch is
		    // reached, since IsMatch throws on null input.
		    ValidateAccountFormat(() => string.IsNullOrEmpty(formattedAccountNumber), ValidationCodes.AccountMissing);
		    var regEx = new Regex(ACCOUNTFORMAT);
            ValidateAccountFormat(() => !regEx.IsMatch(formattedAccountNumber), ValidationCodes.AccountInvalidFormat);
        }

        void ValidateAccountFormat(Func<bool> validationFailure, ValidationCodes errorCode)
        {
            if (validationFailure())
		    {
                // The attached BusinessObject is a fresh blank account, not one carrying the
                // rejected number.
                throw new HuxleyValidationException(new ValidationResult(errorCode, Severity.Fatal)
		        {
		            BusinessObject = ((IBusinessObjectService<IAccount>) ServiceInstance).GetNewItem(),
		            Severity = Severity.Fatal,
		            PropertyName = "Identifier"
		        });
		    }
        }

		public IAccount CreateNewAccount(string formattedAccountNumber, string accountName)
		{
			var account = ((IBusinessObjectService<IAccount>)ServiceInstance).GetNewItem();

            var regEx = new Regex(ACCOUNTFORMAT);
		    // Expects a number that has passed ValidateAccount. For "4-1000" the Type group is
		    // "4", which gives the AccountType whose value is 4. When nothing matches, the group
		    // is empty and Convert.ToInt32 throws FormatException.
		    var accountType = (AccountType) Convert.ToInt32(regEx.Match(formattedAccountNumber).Groups["Type"].Value);

			account.SubType = _accountTypeMap[accountType];
			account.Identifier = formattedAccountNumber;
			account.AccountName = accountName;
			account.IsVisible = true;
			var taxCode = GetDefaultTaxCode();
			// When the tax code service reports no default, TaxCodeId keeps the new item's value.
			if (taxCode != null)
				account.TaxCodeId = taxCode.Id;

			return account;
		}

		private ITaxCode GetDefaultTaxCode()
		{
			return Application.CreateService<ITaxCodeService>(CompanyFile).GetDefaultTaxCode();
		}

		private static readonly ImmutableDictionary<AccountType, SubAccountType> _accountTypeMap = new ImmutableDictionary<AccountType, SubAccountType>(
			new System.Collections.Generic.Dictionary<AccountType, SubAccountType>
			{
				{AccountType.Asset, SubAccountType.OtherAsset},
				{AccountType.CostOfSales, SubAccountType.CostOfSales},
				{AccountType.Equity, SubAccountType.Equity},
				{AccountType.Expense, SubAccountType.Expense},
				{AccountType.Income, SubAccountType.Income},
				{AccountType.Liability, SubAccountType.OtherLiability},
				{AccountType.OtherExpense, SubAccountType.OtherExpense},
				{AccountType.OtherIncome, SubAccountType.OtherIncome}
			});
	}
}
