/*
 * Holds the header and single-line values of a transfer in private fields behind public
 * properties, for concrete subclasses to fill and expose. Each setter compares the incoming value
 * with the stored one. Only when they differ does it store the value and raise a property-changed
 * notification through the base class's OnPropertyChangedEvent. The property name in each
 * notification is a string literal, so renaming a property means changing its literal too, or
 * listeners keep seeing the old name. Each property carries MapPropertyFrom with a source member
 * name identical to its own.
 */
using System;
using VALNEVIK.Huxley.Utilities.Attributes;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Core;
using System.ComponentModel;


namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
	[Serializable]
	public abstract class SimpleTransferSingleLineHelperObject : HelperObjectBase, ISimpleTransferSingleLineHelperObject
	{
		#region Constructors

		/// <summary>
		/// The class is abstract and the constructor initialises nothing, so ints and EventAmount
		/// start at 0, strings and nullable ids at null, and DateOccurred at DateTime.MinValue.
		/// </summary>
		protected SimpleTransferSingleLineHelperObject()
		{
			
		}

		#endregion //Constructors

		#region Implementation of BackedHelperObject<IBaseTransferEvent>

		[MapPropertyFrom("EventAccountId")]
		public int EventAccountId
		{
			get
			{
				return _eventAccountId;
			}

			set
			{
				// Skipping equal values means assigning 7 twice raises only one notification, and
				// re-assigning the current value never notifies.
				if(_eventAccountId == value)
					return;
				_eventAccountId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("EventAccountId"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<IBaseTransferEvent>

		#region Implementation of BackedHelperObject<IBusinessDocument>

		[MapPropertyFrom("EventId")]
		public string EventId
		{
			get
			{
				return _eventId;
			}

			set
			{
				// String == compares contents rather than references, so an equal string built
				// elsewhere counts as unchanged.
				if(_eventId == value)
					return;
				_eventId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("EventId"));
			}
		}

		[MapPropertyFrom("DateOccurred")]
		public System.DateTime DateOccurred
		{
			get
			{
				return _dateOccurred;
			}

			set
			{
				// DateTime == compares ticks only, so a value that differs from the stored one
				// only in Kind is treated as unchanged and neither stored nor announced.
				if(_dateOccurred == value)
					return;
				_dateOccurred = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DateOccurred"));
			}
		}

		[MapPropertyFrom("CardId")]
		public System.Nullable<int> CardId
		{
			get
			{
				return _cardId;
			}

			set
			{
				// Lifted equality on Nullable<int> treats null and null as equal and null and 3 as
				// unequal, so clearing a set CardId to null does raise the notification.
				if(_cardId == value)
					return;
				_cardId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("CardId"));
			}
		}

		[MapPropertyFrom("CategoryId")]
		public System.Nullable<int> CategoryId
		{
			get
			{
				return _categoryId;
			}

			set
			{
				if(_categoryId == value)
					return;
				_categoryId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("CategoryId"));
			}
		}

		[MapPropertyFrom("Memo")]
		public string Memo
		{
			get
			{
				return _memo;
			}

			set
			{
				if(_memo == value)
					return;
				_memo = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("Memo"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<IBusinessDocument>

		#region Implementation of BackedHelperObject<IBaseTransferEventBase>

		[MapPropertyFrom("EventAmount")]
		public decimal EventAmount
		{
			get
			{
				return _eventAmount;
			}

			set
			{
				// Decimal == compares numeric value, so setting 10.00m over 10.0m raises nothing
				// and the stored scale stays 10.0m.
				if(_eventAmount == value)
					return;
				_eventAmount = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("EventAmount"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<IBaseTransferEventBase>

		#region Implementation of BackedHelperObject<ICashPaymentEventLineBase>

		[MapPropertyFrom("LineAccountId")]
		public int LineAccountId
		{
			get
			{
				return _lineAccountId;
			}

			set
			{
				if(_lineAccountId == value)
					return;
				_lineAccountId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("LineAccountId"));
			}
		}

		[MapPropertyFrom("TaxCodeId")]
		public System.Nullable<int> TaxCodeId
		{
			get
			{
				return _taxCodeId;
			}

			set
			{
				if(_taxCodeId == value)
					return;
				_taxCodeId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("TaxCodeId"));
			}
		}

		[MapPropertyFrom("JobId")]
		public System.Nullable<int> JobId
		{
			get
			{
				return _jobId;
			}

			set
			{
				if(_jobId == value)
					return;
				_jobId = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("JobId"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<ICashPaymentEventLineBase>

		#region Fields

		private int _eventAccountId;

		private string _eventId;

		private System.DateTime _dateOccurred;

		private System.Nullable<int> _cardId;

		private System.Nullable<int> _categoryId;

		private string _memo;

		private decimal _eventAmount;

		private int _lineAccountId;

		private System.Nullable<int> _taxCodeId;

		private System.Nullable<int> _jobId;

		#endregion //Fields
	}
}
