/*
 * Holds a general journal being recorded, or a list of them, along with the ids a save updated,
 * the template editing state and custom numbering. Get-only flags say whether the journal may be
 * edited or deleted and whether it is reconciled.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The general journal being recorded (or a list of them), and what the screen may do with it.</summary>
    public interface IRecordJournalContainer : IObjectContainer, IPublishableBusinessEventContainer
    {
        IGeneralAccountingEvent GeneralAccountingEvent { get; set; }
        IEnumerable<IGeneralAccountingEvent> GeneralAccountingEventList { get; set; }
        IEnumerable<int> UpdatedGeneralAccountingIds { get; set; }
        bool IsInEditTemplateMode { get; set; }
        int ActionId { get; set; }
        /// <summary>
        /// These numbering members are get-only here, so only the implementation sets them.
        /// </summary>
        bool UseCustomNumber { get; }
        string CustomNumber { get; }
        string NextEventId { get; }
        bool IsFinanciallyEditable { get; }
        bool IsFinanciallyDeletable { get; }
        bool IsBusinessEventReconciled { get; }
        bool UpdateTemplateOnSave { get; set; }
    }
}
