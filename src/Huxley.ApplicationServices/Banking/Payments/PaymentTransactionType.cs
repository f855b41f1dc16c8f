/*
 * Explicitly numbers four payment kinds 0 to 3, fixing their integer values.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
	public enum PaymentTransactionType
	{
		SpendMoney = 0,
		PayBills = 1,
		PayEmployees = 2,
		PayLiability = 3
	}
}
