/*
 * Builds a cloneable, serializable snapshot of a cash payment event for the spend-money case by
 * copying header values and at most the first line into the inherited properties. Because every
 * value goes through the setters, construction raises a notification for each property that moves
 * off its default. It adds LineDescription and Text01, which use the same notify-on-change setters
 * and also carry HelperPropertyMapping.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.Utilities.Attributes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Components.Core;
using System.ComponentModel;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
	[Serializable]
	public class SpendMoneyHelperObject : SimpleTransferSingleLineHelperObject, ISpendMoneyHelperObject, ICloneable
	{
		#region Constructors

		public SpendMoneyHelperObject()
		{
			
		}

		public SpendMoneyHelperObject(ICashPaymentEvent cashPaymentEvent)
			: this()
		{
			// IBaseTransferEvent
			this.EventAccountId				= cashPaymentEvent.AccountId.Value;

			// IBusinessDocument
			this.EventId					= cashPaymentEvent.EventId;
			this.DateOccurred				= cashPaymentEvent.DateOccurred;
			this.CardId						= cashPaymentEvent.CardId;
			this.CategoryId					= cashPaymentEvent.CategoryId;
			this.Memo						= cashPaymentEvent.Memo;

			// IBaseTransferEventBase
			this.EventAmount				= cashPaymentEvent.Amount.Value;

			// Lines after the first are ignored. With no lines, EventAmount keeps the event's own
			// Amount, and the line fields keep their defaults: LineAccountId 0, and null for the
			// rest.
			if(cashPaymentEvent.Lines.Count > 0)
			{
				ICashPaymentEventLineBase line		= cashPaymentEvent.Lines.First();

				// ICashPaymentEventLineBase
				this.LineAccountId					= line.AccountId.Value;
				// This overwrites the event-level amount assigned above, so whenever a first line
				// exists, the line value wins.
				this.EventAmount					= line.Amount.Value;
				if(line.TaxTransaction != null)
				{
					this.TaxCodeId					= line.TaxTransaction.TaxCodeId;
					// For example, a line amount of 100 with an effective tax of 10 gives an
					// EventAmount of 110. Without a tax transaction it stays 100 and TaxCodeId
					// stays null.
					this.EventAmount				= line.Amount.Value + line.TaxTransaction.EffectiveTaxAmount.Value;
				}
				this.JobId							= line.JobId;
				this.LineDescription				= line.Description;
			}

		}

		#endregion //Constructors

		#region Implementation of BackedHelperObject<ICashPaymentEventLineBase>
		
		[MapPropertyFrom("LineDescription")]
		[HelperPropertyMapping("ICashPaymentEventLineBase.Description")]
		public string LineDescription
		{
			get
			{
				return _lineDescription;
			}

			set
			{
				if(_lineDescription == value)
					return;
				_lineDescription = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("LineDescription"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<ICashPaymentEventLineBase>

		#region Implementation of BackedHelperObject<ICashPaymentEvent>
		
		[MapPropertyFrom("Text01")]
		[HelperPropertyMapping("ICashPaymentEvent.Text01")]
		public string Text01
		{
			get
			{
				return _text01;
			}

			set
			{
				if(_text01 == value)
					return;
				_text01 = value;
				OnPropertyChangedEvent(this, new PropertyChangedEventArgs("Text01"));
			}
		}

		#endregion	//Implementation of BackedHelperObject<ICashPaymentEvent>

		#region Fields

		private string _lineDescription;

		private string _text01;

		#endregion	//Fields

		#region Implementation of ICloneable

		/// <summary>
		/// MemberwiseClone copies every field, including the inherited ones, without running a
		/// constructor. The fields declared in these classes are value types or strings, so none of
		/// them is shared mutably between the copies.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		#endregion
	}
}
