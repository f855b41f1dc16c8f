/*
 * Adds two payment-side strings, PaymentEventId and PaymentMemo, to the single-line transfer
 * values, using the same compare-then-notify setters and MapPropertyFrom attributes as its base.
 */
using VALNEVIK.Huxley.Utilities.Attributes;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Core;
using System.ComponentModel;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
	public abstract class SimpleTransferWithPaymentHelperObject : SimpleTransferSingleLineHelperObject, ISimpleTransferWithPaymentHelperObject
	{
		#region Constructors

		/// <summary>
		/// Both payment fields stay null until assigned, because nothing is initialised here.
		/// </summary>
		protected SimpleTransferWithPaymentHelperObject()
		{
			
		}

		#endregion //Constructors

		#region Implementation of BackedHelperObject<IBaseTransferEventWithPayment>

		[MapPropertyFrom("PaymentEventId")]
		public string PaymentEventId
		{
			get
			{
				return _paymentEventId;
			}

			set
			{
				// Assigning null while the field is already null, or assigning an equal string,
				// raises no notification.
				if(_paymentEventId == value)
					return;
				_paymentEventId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("PaymentEventId"));
			}
		}

		[MapPropertyFrom("PaymentMemo")]
		public string PaymentMemo
		{
			get
			{
				return _paymentMemo;
			}

			set
			{
				if(_paymentMemo == value)
					return;
				_paymentMemo = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("PaymentMemo"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<IBaseTransferEventWithPayment>

		#region Fields

		private string _paymentEventId;

		private string _paymentMemo;

		#endregion //Fields
	}
}
