/*
 * Holds settable bank account, remitter and processing details behind IBankPaymentDetails, with no
 * validation or defaults beyond the type defaults.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
    public class BankPaymentDetails : IBankPaymentDetails
    {
        public string BSBNumber { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccountNumber { get; set; }
        public string RemitterName { get; set; }
        public string BankCode { get; set; }
        public string DirectEntryUserId { get; set; }
        public bool UseSelfBalancingLine { get; set; }
        /// <summary>
        /// Bank and system processing dates are separate values; nothing here ties one to the
        /// other.
        /// </summary>
        public DateTime DateBankProcessing { get; set; }
        public DateTime DateSystemProcessing { get; set; }
        public string EventParticulars { get; set; }
        public string EventCode { get; set; }
        public string EventReference { get; set; }
        public string AccountParticulars { get; set; }
        public string AccountCode { get; set; }
        public string AccountReference { get; set; }
    }
}
