/*
 * Describes one payment line with its transaction type, an amount exposed without a setter, payee
 * account details, and reference, particulars, code and memo text.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
	public interface IBankPaymentLine
	{
		PaymentTransactionType Type { get; set; }
		IMutableAmount Amount { get; }
		string BSBNumber { get; set; }
		string BankAccountName { get; set; }
		string BankAccountNumber { get; set; }
		string Reference { get; set; }
		string Particulars { get; set; }
		string Code { get; set; }
		string Memo { get; set; }
	}
}
