/*
 * Carries settable header values for a bank payment file. These are the paying account's identity,
 * remitter and user identifiers, two processing dates and a self-balancing-line switch. They also
 * include particulars, code and reference for both account and event.
 */
using System;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
	public interface IBankPaymentDetails
	{
		string BSBNumber { get; set; }
		string BankAccountName { get; set; }
		string BankAccountNumber { get; set; }
		string RemitterName { get; set; }
		string BankCode { get; set; }
		string DirectEntryUserId { get; set; }
		bool UseSelfBalancingLine { get; set; }
		DateTime DateBankProcessing { get; set; }
		DateTime DateSystemProcessing { get; set; }
		string AccountParticulars { get; set; }
		string AccountCode { get; set; }
		string AccountReference { get; set; }
		string EventParticulars { get; set; }
		string EventCode { get; set; }
		string EventReference { get; set; }
	}
}
