using System;
using System.ComponentModel;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Baseline.Registry;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.Attributes;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    #region ReceiveMoneyHelperObject

    /// <summary>
    /// Helper object that allows the user to edit single-line Cash Receipt events and insert them into the system.
    /// </summary>
    public class ReceiveMoneyHelperObject : SimpleTransferSingleLineHelperObject, IReceiveMoneyHelperObject
    {
        
        #region Private Fields
        private string _lineDescription;
        #endregion Private Fields

        #region IReceiveMoneyHelperObject Members

        #region Properties
        /// <summary>
        /// By default the Line-Description is automatically populated by the Line-Memo when it is not yet modified by
        /// user. After the user changes value in Line-Description, the Line-Memo's change will no longer update the 
        /// Line-Description (in the Screen).
        /// </summary>
        [HelperPropertyMappingAttribute("ICashPaymentEventLineBase.Description")]
        [MapPropertyFrom("LineDescription")]
        public string LineDescription
        {
            get { return _lineDescription; }
            set
            {
                // An unchanged value returns early, so no PropertyChanged event fires for a no-op
                // set.
                if (_lineDescription == value) return;

                _lineDescription = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("LineDescription"));
            }
        }
        #endregion Properties

        #endregion IReceiveMoneyHelperObject Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiveMoneyHelperObject"/> class.
        /// </summary>
        public ReceiveMoneyHelperObject()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiveMoneyHelperObject"/> class from an existing cash receipt event.
        /// </summary>
        /// <param name="cashReceiptEvent">The cash receipt event.</param>
        public ReceiveMoneyHelperObject(ICashReceiptEvent cashReceiptEvent)
        {
            // When the class is instantiated from an existing cash receipt, it is assumed to be in a FullEdit state, in
            // which the helper properties will be the same as those in the original event.
            // Currently we only populate the basic properties of the item(s) in the event. Percentages, general
            // journal tags and splits are left for future use.
            EventAccountId = cashReceiptEvent.AccountId.Value;
            EventId = cashReceiptEvent.EventId;
            DateOccurred = cashReceiptEvent.DateOccurred;
            CardId = cashReceiptEvent.CardId;
            CategoryId = cashReceiptEvent.CategoryId;
            Memo = cashReceiptEvent.Memo;
            EventAmount = cashReceiptEvent.Amount.Value;

            if (cashReceiptEvent.Lines.Count > 0)
            {
                // Only the first line is read. Any further lines in the receipt are ignored.
                var line = System.Linq.Enumerable.First(cashReceiptEvent.Lines);
                LineAccountId = line.AccountId.Value;
                // This overwrites the event-level amount taken above, so the helper amount always
                // comes from the first line when one exists.
                EventAmount = line.Amount.Value;
                if (line.TaxTransaction != null)
                {
                    //if line has a tax, the TaxAmount is the event amount excluded the tax amount AND the TaxCodeId is set
                    TaxCodeId = line.TaxTransaction.TaxCodeId;
                    // The helper amount is rebuilt as the line amount plus its effective tax. For
                    // example, a line of 100 with 10 tax gives an EventAmount of 110.
                    EventAmount = line.Amount.Value + line.TaxTransaction.EffectiveTaxAmount.Value;
                }
                JobId = line.JobId;
                LineDescription = line.Description;
            }
        }
        #endregion Constructors

        #region ICloneable Members
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // MemberwiseClone copies fields shallowly. Reference-typed fields end up shared
            // between the copy and the original.
            return MemberwiseClone();
        }
        #endregion ICloneable Members
    }
    #endregion ReceiveMoneyHelperObject
}
