/*
 * Represents one payment line whose amount is stored in a plain decimal field and exposed as an
 * IMutableAmount built over lambdas that read and assign that field.
 */
using System;
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
    internal class BankPaymentLine : IBankPaymentLine
    {
        /// <summary>
        /// The wrapper holds delegates, so it is not serialized; _mcAmount carries the value and
        /// OnDeserialized rebuilds the wrapper.
        /// </summary>
        [NonSerialized]
        private IMutableAmount _amount;
        private decimal _mcAmount;

        /// <summary>
        /// Leaves _amount null, so Amount returns null until deserialization rebuilds it.
        /// </summary>
        public BankPaymentLine()
        {
        }

        public BankPaymentLine(decimal amount)
        {
            _mcAmount = amount;
            _amount = new MutableAmount(() => _mcAmount, v => _mcAmount = v);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _amount = new MutableAmount(() => _mcAmount, v => _mcAmount = v);
        }

        public PaymentTransactionType Type { get; set; }

        public IMutableAmount Amount
        {
            get { return _amount; }
        }

        public string BSBNumber { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccountNumber { get; set; }
        public string Reference { get; set; }
        public string Particulars { get; set; }
        public string Code { get; set; }
        public string Memo { get; set; }
    }
}
