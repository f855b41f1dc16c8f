/*
 * Imports contact log rows for cards. Each record first resolves exactly one card, and in RecordID
 * mode also the existing log, through a per-record EntityHelper. The matching log is then fetched
 * or a new one created for that card, and the values are handed to ContactLogFormatter. Validation
 * rules registered in AddImportRules normalise elapsed time, dates and the remove-from-alert flag
 * in the record before it is applied. Card lookup failures surface as HuxleyValidationException
 * from the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	[RegisterProfiledType(typeof(IContactLogImportService), ProductCode.Huxley)]
	public class ContactLogImportServices : ImportService<IContactLog, IContactLogService>, IContactLogImportService
	{
		/// <summary>
		/// "Name" carries the card's last name and "Name2" its first name, as passed to
		/// EntityHelper.Init.
		/// </summary>
		const string PROPERTY_LAST_NAME = "Name";
		const string PROPERTY_NAME = "Name2";
		const string PROPERTY_CARD_IDENTIFIER = "CardId";
		const string PROPERTY_CARD_RECORD_ID = "CardRecordId";
		const string PROPERTY_CONTACT = "ContactName";
		const string PROPERTY_DATE = "Date";
		const string PROPERTY_NOTES = "Notes";
		const string PROPERTY_ELAPSED_TIME = "ElapsedTime";
		const string PROPERTY_RECONTACT_DATE = "ReContactDate";
		const string PROPERTY_REMOVE_FROM_CONTACT_ALERT = "RemoveFromContactAlert";
		const string PROPERTY_CONTACT_LOG_RECORD_ID = "ContactLogRecordId";

		/// <summary>
		/// Recreated in OnAfterFetchRecord, so it only ever describes the current record.
		/// </summary>
		private EntityHelper _helper;

		public ContactLogImportServices( ICompanyFile cf) : base( cf)
		{
			AcceptableMode = DuplicateCheckMode.EditAdd | DuplicateCheckMode.AddOnly | DuplicateCheckMode.EditOnly;
			AcceptableIdentifyBy = IdentifyBy.Name | IdentifyBy.RecordID;
		}

		protected override IEntityFormatter<IContactLog> GetFormatter()
		{
			return new ContactLogFormatter(CompanyFile, Cache);
		}

		/// <summary>
		/// Narrows the modes per identification: Name allows AddOnly or EditOnly, Identifier allows
		/// only EditOnly, and RecordID allows all three. Any other value falls back to
		/// AcceptableMode.
		/// </summary>
		public override DuplicateCheckMode GetAcceptableMode( IdentifyBy identifyBy)
		{
			switch( identifyBy)
			{
			case IdentifyBy.Name: return DuplicateCheckMode.AddOnly | DuplicateCheckMode.EditOnly;
			case IdentifyBy.Identifier: return DuplicateCheckMode.EditOnly;
			}

			if( identifyBy == IdentifyBy.RecordID)
			{
				return DuplicateCheckMode.EditAdd | DuplicateCheckMode.AddOnly | DuplicateCheckMode.EditOnly;
			}

			return AcceptableMode;
		}

		public override IEnumerable<IImportExportPropertyInfo> GetProperties()
		{
			// Keeps only properties whose attribute carries the ContactLog_ prefix.
			return base.GetProperties().Where( x => x.Attribute.StartsWith(new[] {"ContactLog_"}));
		}

		protected override IEnumerable<Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>> GetMappingValidators()
		{
			var ms = base.GetMappingValidators();
			return ms.Concat( new Func<ImportSettings, IReadOnlyCollection<string>, IEnumerable<IValidationResult>>[] {GetConditionlPropertyValidations});
		}

		/// <summary>
		/// A fresh helper per record resets the resolved card, the cached card list and the
		/// validated flag, so nothing carries over between records.
		/// </summary>
		protected override void OnAfterFetchRecord()
		{
			_helper = new EntityHelper( CompanyFile);
			_helper.Init(GetRecordValue(PROPERTY_LAST_NAME, ""), GetRecordValue(PROPERTY_NAME, ""),
				GetRecordValue(PROPERTY_CARD_IDENTIFIER, ""),
				GetRecordValue(PROPERTY_CARD_RECORD_ID, ""),
				GetRecordValue(PROPERTY_CONTACT_LOG_RECORD_ID, ""), GetRecordValue(PROPERTY_DATE, ""),
				IdentifyBy, Mode);
		}

		/// <summary>
		/// ValidateEntity throws HuxleyValidationException when no single card can be resolved.
		/// After it succeeds, Card returns the cached card without querying again.
		/// </summary>
		protected override IContactLog GetNewItem()
		{
			var service = CompanyFile.Application.CreateService<IContactLogService>(CompanyFile);
			_helper.ValidateEntity();

			return service.GetNewItem( _helper.Card.Id );
		}

		/// <summary>
		/// Existing logs are found only by the ContactLogRecordId column; an empty or non-numeric
		/// value returns null.
		/// </summary>
		protected override IContactLog GetItem( ImportSettings settings)
		{
			var service = CompanyFile.Application.CreateService<IContactLogService>(CompanyFile);
			var idString = GetRecordValue(PROPERTY_CONTACT_LOG_RECORD_ID);
			if( !string.IsNullOrEmpty(idString))
			{
				int id;
				if( int.TryParse( idString, out id))
				{
					return service.GetItemById( id);
				}
				return null;
			}
			return null;
		}

	    protected override void AddImportRules()
		{
			// The same card check is registered on all three identifying columns. The helper
			// caches its result, so each registration sees the same outcome.
			ImportValidationManager.AddImportRule(ValidationCard, Severity.Warning, PROPERTY_LAST_NAME);
			ImportValidationManager.AddImportRule(ValidationCard, Severity.Warning, PROPERTY_CARD_IDENTIFIER);
			ImportValidationManager.AddImportRule(ValidationCard, Severity.Warning, PROPERTY_CARD_RECORD_ID);

			ImportValidationManager.AddImportRule(ValidateDate, Severity.Info, PROPERTY_DATE);
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Info, PROPERTY_CONTACT, ValidationCodes.NameTooLong);
			ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Info, PROPERTY_NOTES, ValidationCodes.ContactNotesTooLong);
			ImportValidationManager.AddImportRule( CommonImportRules.IsDate, Severity.Info, PROPERTY_RECONTACT_DATE, ValidationCodes.ContactSuggestedDateFormattedIncorrectly);
			ImportValidationManager.AddImportRule( RemoveContact, Severity.Info, PROPERTY_REMOVE_FROM_CONTACT_ALERT);
			ImportValidationManager.AddImportRule( ValidateTime, Severity.Info, PROPERTY_ELAPSED_TIME);
		}

		/// <summary>
		/// With the default pattern, up to four digits mean minutes, and h:mm means hours plus
		/// minutes 00–59. For example, "1:30" becomes "90" and "45" stays 45, while "12345" fails.
		/// The default maximum of 60*99+59 is 5999 minutes, so "100:00" (6000) is rejected and
		/// blanked. Rule parameters Pattern and MaxMinutes can override both limits. An empty value
		/// passes unchanged.
		/// </summary>
		private bool ValidateTime( ref string value, ImportRuleArgs e)
		{
			if( !string.IsNullOrEmpty(value))
			{
				var pattern = e.Rule.Parameters.GetFirstValueByName( "Pattern", @"^(?<minute>[\d]{1,4})$|^(?<hour>[\d]+):(?<minute>[0-5][0-9])$");
				var matched = Regex.Match(value, pattern);
				if (!matched.Success)
				{
					value = "";
					e.Result.Code = ValidationCodes.ContactElapsedTimeFormattedIncorrectly;
					return false;
				}

				// When the minutes-only branch matched, the hour group is empty and reads as the
				// fallback 0.
				var hours = matched.Groups["hour"].Value.ToInteger(0);
				var minutes = matched.Groups["minute"].Value.ToInteger(0);
				var totalMinutes = hours*60 + minutes;

				if( totalMinutes > e.Rule.Parameters.GetFirstValueByName( "MaxMinutes", 60*99 + 59))
				{
					value = "";
					e.Result.Code = ValidationCodes.ContactElapsedTimeTooLong;
					return false;
				}
				value = totalMinutes.ToString();
			}
			return true;
		}

		/// <summary>
		/// A date that is missing or unreadable becomes today when adding, or when no existing log
		/// was matched. Otherwise the cell is blanked so the existing date stays. Because
		/// ContactLog is only filled in RecordID mode, other modes always take the today branch.
		/// Valid dates are rewritten in the current culture's short date form.
		/// </summary>
		private bool ValidateDate( ref string value, ImportRuleArgs e)
		{
			var dt = value.ToDateTime();
			if( !dt.HasValue)
			{
				// In AddOnly mode the helper is not touched here, because of short-circuit
				// evaluation.
				if( Mode == DuplicateCheckMode.AddOnly || _helper.ContactLog == null)
				{
				    value = DateUtility.TodayForServices().ToShortDateString();
					e.Result.Code = ValidationCodes.ContactDateMissing;
				}
				else
				{
					value = "";
					e.Result.Code = ValidationCodes.ContactDateFormattedIncorrectly;
				}
				return false;
			}

			value = dt.Value.ToShortDateString();
			return true;
		}

		/// <summary>
		/// Ignores the cell value and passes only when the helper resolved a card.
		/// </summary>
		private bool ValidationCard( ref string value, ImportRuleArgs e)
		{
			_helper.ValidateEntity();
			return _helper.Card != null;
		}

		private bool RemoveContact( ref string value, ImportRuleArgs e)
		{
			// "N" and "" mean the same thing
			if( !string.IsNullOrEmpty(value))
			{
				// Normalises input, so " y " becomes "Y" and is treated as removal.
				value = value.Trim().ToUpper();
				if( value == "Y") // this is the knock out value
				{
					// Blanks the re-contact date in the record so later rules and the formatter
					// see no suggested date.
					SetRecordValue( PROPERTY_RECONTACT_DATE, "");
				}
			}
			return true;
		}

		/// <summary>
		/// Resolves the card, and in RecordID mode the existing contact log, from one record's
		/// identifying columns. It caches the outcome until Init is called again.
		/// </summary>
		private class EntityHelper
		{
			private string _lastName;
			private string _firstName;
			private string _cardId;
			private int? _cardRecordId;
			private DateTime? _date;
			private int? _logRecordId;
			private IdentifyBy _identifyBy;
			private DuplicateCheckMode _mode;

			private ISAPICompanyFile _companyFile;
			private IIntCardService _service;
			private IEnumerable<ICard> _allCards;

			private ICard _card;
			private IContactLog _contactLog;
			private bool _entityValidated;


			/// <summary>
			/// The result card.
			/// </summary>
			public ICard Card
			{
				get
				{
					ValidateEntity();
					return _card;
				}
			}

			public IContactLog ContactLog
			{
				get
				{
					ValidateEntity();
					return _contactLog;
				}
			}

			public EntityHelper(ISAPICompanyFile companyFile)
			{
				_companyFile = companyFile;
				_service = _companyFile.Application.CreateService<IIntCardService>(companyFile);
			}

			public void Init( string lastName, string firstName, string cardId, string cardRecordId, string logRecordId, string date,
				IdentifyBy identifyBy, DuplicateCheckMode mode)
			{
				// Clearing the flag forces the next Card or ContactLog access to run the lookup
				// for the new values.
				_entityValidated = false;

				_lastName = lastName;
				_firstName = firstName;
				_cardId = cardId;
				_cardRecordId = cardRecordId.ToInteger();
				// An unreadable or empty date defaults to today.
				_date = date.ToDateTime() ?? DateUtility.TodayForServices();
				_logRecordId = logRecordId.ToInteger();
				_identifyBy = identifyBy;
				_mode = mode;

				_card = null;
				_contactLog = null;
				_allCards = null;
			}

			public void ValidateEntity()
			{
				// The flag is set in the finally block even when a lookup throws. A failed record
				// therefore throws once, and later calls return quietly with a null card, which is
				// how ValidationCard reports false.
				if (_entityValidated) return;

				try
				{
					_card = null;
					_contactLog = null;
					// Over-length identifiers are blanked before the emptiness check, so they
					// count as missing.
					SanitizeRawIdentifiers();

					// Step 1: validate the card's fields
					if (string.IsNullOrEmpty(_lastName) && string.IsNullOrEmpty(_firstName) && string.IsNullOrEmpty(_cardId) &&
						!_cardRecordId.HasValue)
					{
						throw new HuxleyValidationException(new ValidationResult(ValidationCodes.CardMissingHeader, Severity.Warning));
					}

					// Step 2: validate the entity is exist or not
					if (_identifyBy == IdentifyBy.RecordID)
					{
						// Identify By: RecordID
						if (!_logRecordId.HasValue)
						{
							throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ContactLogImportFileRecordIDMissing,
								Severity.Warning));
						}

						var contactLogService = _companyFile.Application.CreateService<ISAPIContactLogService>(_companyFile);

						_card = QueryCard();
						// Loads every contact log and keeps the one whose card and id both match.
						// If the card or log id does not match, the result is null, which means a
						// new log in EditAdd or AddOnly mode.
						_contactLog = contactLogService.GetAllItems()
							.Where(
								x =>
									_card != null && x.CardId == _card.Id && _logRecordId.HasValue &&
									x.Id == _logRecordId.Value).FirstOrDefault();

						if (_mode == DuplicateCheckMode.EditOnly && _contactLog == null)
						{
							throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ContactLogImportCantFindMatchingItem,
								Severity.Warning));
						}
					}
					else
					{
						_card = QueryCard();
					}
				}
				finally
				{
					_entityValidated = true;
				}
			}
			private void SanitizeRawIdentifiers()
			{
				// A last name over 50 characters is blanked. The first name is blanked whenever
				// the last name ends up empty or the first name exceeds 50 characters, so a
				// 60-character last name discards both. Card ids over 15 characters are blanked.
				if (!string.IsNullOrEmpty(_lastName) && _lastName.Length > 50) _lastName = "";
				if (string.IsNullOrEmpty(_lastName) || (!string.IsNullOrEmpty(_firstName) && _firstName.Length > 50)) _firstName = "";
				if (!string.IsNullOrEmpty(_cardId) && _cardId.Length > 15) _cardId = "";
			}

			/// <summary>
			/// Narrows candidates step by step: record id first, then card id, then name. Each
			/// later step filters the cards already found, or looks cards up when none were found
			/// yet. Exactly one card must remain: none raises ImportCardNotFoundByCardId and
			/// several raise ImportCardMatchedMore. For example, record id 12 whose card has
			/// identifier "C002", with card id "C001" in the file, filters down to nothing and
			/// throws.
			/// </summary>
			private ICard QueryCard()
			{
				var cards = new List<ICard>();

				if (_cardRecordId.HasValue)
				{
					var card = _service.GetItemById(_cardRecordId.Value);
					if (card == null)
					{
						// Identify By: card's RecordId does not exist in library
						throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardNotFoundByCardId,
							Severity.Warning));
					}
					cards.Add(card);
				}

				if (!string.IsNullOrEmpty(_cardId))
				{
					if (cards.Count > 0)
					{
						cards.RemoveItems(x => x.Identifier != _cardId);
						if (cards.Count == 0)
						{
							// Identify By: import card does not match the card specified by recordID
							throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardNotFoundByCardId,
								Severity.Warning));
						}
					}
					else if (_cardId == "*None")
					{
						// "*None" is matched by scanning the full card list, so several cards may
						// match; that case is then rejected as ambiguous at the end.
						cards.AddRange(GetAllCards().Where(x => x.Identifier == _cardId));
						if (cards.Count == 0)
						{
							// Identify By: import card cannot be found
							throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardNotFoundByCardId,
								Severity.Warning));
						}
					}
					else
					{
						var card = _service.GetCardByIdentifier(_cardId);
						if (card == null)
						{
							// Identify By: card's ID does not exist in library
							throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardNotFoundByCardId,
								Severity.Warning));
						}
						cards.Add(card);
					}
				}

				if (!string.IsNullOrEmpty(_lastName))
				{
					if (cards.Count > 0)
					{
						cards.RemoveItems(x => !x.NameMatched(_lastName, _firstName));

						if (cards.Count == 0)
						{
							// Identify By: import card does not match the card specified by recordID
							throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardNotFoundByCardId, Severity.Warning));
						}
					}
					else
					{
						// A name-only lookup can return several cards, for example two named
						// Smith, which fails the single-card check below.
						cards.AddRange(_service.GetCardsByName(_firstName, _lastName).Cast<ICard>());
					}
				}

				if (cards.Count == 0)
				{
					throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardNotFoundByCardId, Severity.Warning));
				}
				if (cards.Count > 1)
				{
					throw new HuxleyValidationException(new ValidationResult(ValidationCodes.ImportCardMatchedMore, Severity.Warning));
				}

				return cards[0];
			}

			/// <summary>
			/// Loads all cards at most once per helper, and only when the "*None" path needs them.
			/// </summary>
			private IEnumerable<ICard> GetAllCards()
			{
				if (_allCards == null && _service != null)
				{
					_allCards = _service.GetAllItems();
				}
				return _allCards;
			}
		}
	}
}
