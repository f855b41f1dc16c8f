/*
 * Carries the data passed to and from a record journal service: one general accounting event, a
 * list of events, the ids of updated events, and edit and permission flags. The publishing
 * properties read their values from GeneralAccountingEvent, so that property must be set before
 * they are read.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Contains properties to pass to and from a Record Journal service
	/// </summary>
	[Serializable]
	public class RecordJournalContainer : IRecordJournalContainer
	{
		#region IRecordJournalContainer Member

		public IGeneralAccountingEvent GeneralAccountingEvent
		{
			get;
			set;
		}

		public IEnumerable<IGeneralAccountingEvent> GeneralAccountingEventList
		{
			get;
			set;
		}

		public IEnumerable<int> UpdatedGeneralAccountingIds
		{
			get;
			set;
		}

		public bool IsInEditTemplateMode { get; set; }

		public int ActionId { get; set; }

		/// <summary>
		/// These flags, and the custom number and next event id below, have internal setters, so
		/// only code in the same assembly can fill them.
		/// </summary>
		public bool UseCustomNumber { get; internal set; }

		public string CustomNumber { get; internal set; }

		public string NextEventId { get; internal set; }

		public bool IsFinanciallyEditable { get; internal set; }

		public bool IsFinanciallyDeletable { get; internal set; }

		public bool IsBusinessEventReconciled { get; internal set; }

		public bool UpdateTemplateOnSave { get; set; }

		#endregion

		#region IPublishableBusinessEventContainer Members

		/// <summary>
		/// Reads through to GeneralAccountingEvent, so this throws NullReferenceException if no
		/// event has been set.
		/// </summary>
		public string EventIdentifier
		{
			get { return GeneralAccountingEvent.EventId; }
		}

		public string CompanyFileEventType
		{
			// Always the name of BusinessEventOfType.General, whatever the event holds.
			get { return BusinessEventOfType.General.ToString(); }
		}

		public DateTime? DateOccurred
		{
			get { return GeneralAccountingEvent.DateOccurred; }
		}

		public bool? IsNew
		{
			get { return GeneralAccountingEvent.IsNew; }
		}

		#endregion
	}
}
