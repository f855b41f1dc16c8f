/*
 * Abstract serializable base holding the fields shared by the transfer helpers. Each setter raises
 * the property-changed notification through OnPropertyChangedEvent with its own property name when
 * given a different value, and stays silent when given the same one. Each property carries
 * MapPropertyFrom with its own name.
 */
using System;
using System.ComponentModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Utilities.Attributes;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A transfer of money out of or into an account with no line of its own (a bank fee paid), telling its listeners of each field that changed.</summary>
    [Serializable]
    public abstract class SimpleTransferHelperObject : HelperObjectBase, ISimpleTransferHelperObject
    {
        /// <summary>
        /// Private, so subclasses change them only through the setters, and every change is
        /// announced.
        /// </summary>
        private int _eventAccountId;
        private string _eventId;
        private DateTime _dateOccurred;
        private int? _cardId;
        private int? _categoryId;
        private string _memo;
        private decimal _eventAmount;

        [MapPropertyFrom("EventAccountId")]
        public int EventAccountId
        {
            get { return _eventAccountId; }
            set
            {
                // An unchanged value raises nothing, so a listener that writes back the value it
                // was told of does not loop.
                if (_eventAccountId == value)
                {
                    return;
                }
                _eventAccountId = value;
                // The name string must equal the property's name for listeners that match on it;
                // rename both together.
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("EventAccountId"));
            }
        }

        [MapPropertyFrom("EventId")]
        public string EventId
        {
            get { return _eventId; }
            set
            {
                // String equality compares by value: null equals null, but going from null to
                // empty counts as a change.
                if (_eventId == value)
                {
                    return;
                }
                _eventId = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("EventId"));
            }
        }

        [MapPropertyFrom("DateOccurred")]
        public DateTime DateOccurred
        {
            get { return _dateOccurred; }
            set
            {
                // DateTime equality compares ticks only, so changing the Kind alone is not a
                // change.
                if (_dateOccurred == value)
                {
                    return;
                }
                _dateOccurred = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("DateOccurred"));
            }
        }

        [MapPropertyFrom("CardId")]
        public int? CardId
        {
            get { return _cardId; }
            set
            {
                // With nullable equality, null to 0 is a change and null to null is not.
                if (_cardId == value)
                {
                    return;
                }
                _cardId = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("CardId"));
            }
        }

        [MapPropertyFrom("CategoryId")]
        public int? CategoryId
        {
            get { return _categoryId; }
            set
            {
                if (_categoryId == value)
                {
                    return;
                }
                _categoryId = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("CategoryId"));
            }
        }

        [MapPropertyFrom("Memo")]
        public string Memo
        {
            get { return _memo; }
            set
            {
                if (_memo == value)
                {
                    return;
                }
                _memo = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("Memo"));
            }
        }

        [MapPropertyFrom("EventAmount")]
        public decimal EventAmount
        {
            get { return _eventAmount; }
            set
            {
                // Decimal equality ignores scale: setting 1.00m over 1.0m raises nothing and keeps
                // 1.0m.
                if (_eventAmount == value)
                {
                    return;
                }
                _eventAmount = value;
                OnPropertyChangedEvent(this, new PropertyChangedEventArgs("EventAmount"));
            }
        }
    }
}
