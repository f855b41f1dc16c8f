/*
 * Lists kinds of banking transaction, numbered from zero in declaration order, so Credit is the
 * enum's default value.
 */
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Banking;
using VALNEVIK.Huxley.API.Services.Banking;
using QifTransaction = System.Collections.Generic.Dictionary<string, string>;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
	public enum TransactionType
	{
		Credit = 0x0,
		Debit,
		Interest,
		Devidend,
		Fee,
		ServiceCharge,
		Deposit,
		Withdrawal,
		POS,
		Transfer,
		Check,
		Payment,
		Cash,
		DirectDeposit,
		DirectDebit,
		RepeatPayment,
		/// <summary>
		/// Other is last; inserting a member above it shifts every later integer value.
		/// </summary>
		Other
	}
}
