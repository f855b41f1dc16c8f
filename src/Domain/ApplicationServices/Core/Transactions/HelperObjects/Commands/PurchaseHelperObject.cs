/*
 * Helper object for a simple purchase, built either empty or from an existing purchase event. The
 * header fields come from the event. When the event has lines, the first line supplies the
 * account, amount, tax code, job and description. The class adds a change-notifying
 * LineDescription to SimpleTransferWithPaymentHelperObject and supports shallow cloning.
 */
using System;
using System.ComponentModel;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.IAPI;
using VALNEVIK.Huxley.Utilities.Attributes;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public class PurchaseHelperObject : SimpleTransferWithPaymentHelperObject, IPurchaseHelperObject, ICloneable
    {
        private string _lineDescription;

        #region Constructor

        public PurchaseHelperObject()
        {
        }

        public PurchaseHelperObject(IPurchaseEvent purchaseEvent)
        {
            EventAccountId = purchaseEvent.AccountId.Value;
            EventId = purchaseEvent.EventId;
            DateOccurred = purchaseEvent.DateOccurred;
            CardId = purchaseEvent.CardId;
            CategoryId = purchaseEvent.CategoryId;
            Memo = purchaseEvent.Memo;
            EventAmount = purchaseEvent.Amount.Value;

            if (purchaseEvent.Lines.Count > 0)
            {
                // Only the first line is read. If that line is not an
                // IPurchaseEventMiscellaneousLine, the cast throws InvalidCastException.
                var line = (IPurchaseEventMiscellaneousLine)purchaseEvent.Lines.First();
                LineAccountId = line.AccountId.Value;
                EventAmount = line.Amount.Value;
                if (line.TaxTransaction != null)
                {
                    TaxCodeId = line.TaxTransaction.TaxCodeId;
                    EventAmount = line.Amount.Value + line.TaxTransaction.EffectiveTaxAmount.Value;
                }
                JobId = line.JobId;
                LineDescription = line.Description;
            }
        }

        #endregion

        #region IPurchaseHelperObject Members

        [MapPropertyFrom("LineDescription")]
        public string LineDescription
        {
            get { return _lineDescription; }
            set
            {
                // Assigning the current value returns early, so PropertyChanged is raised only on
                // a real change.
                if (_lineDescription == value)
                {
                    return;
                }
                _lineDescription = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("LineDescription"));
            }
        }

        #endregion

        public object Clone()
        {
            // The copy is shallow, so the clone's reference-typed fields point at the same objects
            // as the original's.
            return MemberwiseClone();
        }
    }
}
