/*
 * Wraps a transfer money event together with the flags a caller needs for editing it. The
 * identifier, date and new-ness are read from the wrapped event, and the event type is a fixed
 * value.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class TransferMoneyEventContainer : API.ITransferMoneyEventContainer
    {
        #region Properties
        public ITransferMoneyEvent TransferMoneyEvent { get; set; }

        public bool IsInEditTemplateMode { get; set; }

        /// <summary>
        /// This setter and the next three are internal, so only code in this assembly can set the
        /// custom numbering and editability values.
        /// </summary>
        public bool UseCustomNumber { get; internal set; }

        public string CustomNumber { get; internal set; }

        public string NextEventId { get; internal set; }

        public bool IsFinanciallyEditable { get; internal set; }

        public int ActionId { get; set; }

        #endregion
        /// <summary>
        /// These read-through properties dereference TransferMoneyEvent, so it must be assigned
        /// before any of them is read. CompanyFileEventType is always the name of
        /// BusinessEventOfType.TransferMoney and is not taken from the event.
        /// </summary>
        public string EventIdentifier { get { return TransferMoneyEvent.EventId; } }
        public string CompanyFileEventType { get { return BusinessEventOfType.TransferMoney.ToString(); } }
        public DateTime? DateOccurred { get { return TransferMoneyEvent.DateOccurred; } }
        public bool? IsNew { get { return TransferMoneyEvent.IsNew; } }
    }
}
