using System;
using System.ComponentModel;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;
using VALNEVIK.Huxley.Utilities.Attributes;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>
    ///     A helper object to support extension methods with sales events
    /// </summary>
    public class SaleHelperObject : SimpleTransferWithPaymentHelperObject, ISaleHelperObject, ICloneable
    {
        private string _lineDescription;

        /// <summary>
        /// Initialise a new Instance of the <see cref="SaleHelperObject"/> class.
        /// </summary>
        public SaleHelperObject()
        {
        }

        /// <summary>
        /// Initialise a new Instance of the <see cref="SaleHelperObject"/> class from an existing sale event.
        /// </summary>
        /// <param name="saleEvent"><see cref="VALNEVIK.Huxley.API.Entities.ISaleEvent"/> that is to be used to create a new <see cref="SaleHelperObject"/>.</param>
        public SaleHelperObject(ISaleEvent saleEvent)
        {
            EventAccountId = saleEvent.AccountId.Value;
            EventId = saleEvent.EventId;
            DateOccurred = saleEvent.DateOccurred;
            CardId = saleEvent.CardId;
            CategoryId = saleEvent.CategoryId;
            Memo = saleEvent.Memo;
            // This is the event total. It is kept only when the sale has no lines.
            EventAmount = saleEvent.Amount.Value;

            if (saleEvent.Lines.Count > 0)
            {
                // Only the first line is read. The cast throws if that line is not a miscellaneous
                // line.
                var line = (ISaleEventMiscellaneousLine)saleEvent.Lines.First();

                LineAccountId = line.AccountId.Value;
                EventAmount = line.Amount.Value;

                // When tax is present, EventAmount becomes the line amount plus the effective tax.
                // For example, 100 plus 10 gives 110.
                if (line.TaxTransaction != null) { TaxCodeId = line.TaxTransaction.TaxCodeId; EventAmount = line.Amount.Value + line.TaxTransaction.EffectiveTaxAmount.Value; }
                JobId = line.JobId;
                LineDescription = line.Description;
            }
        }

        /// <summary>
        ///     Description used only in Sales Package
        /// </summary>
        [MapPropertyFrom("LineDescription")]
        [HelperPropertyMapping("ISaleEventLineBase.Description")]
        public string LineDescription
        {
            get { return _lineDescription; }
            set
            {
                // An unchanged value raises no PropertyChanged event.
                if (_lineDescription == value) return;

                _lineDescription = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("LineDescription"));
            }
        }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // This is a shallow copy: fields that hold reference types are shared with the
            // original.
            return this.MemberwiseClone();
        }
    }
}
