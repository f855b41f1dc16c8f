/*
 * Builds and serves a fixed decision table for validating personal cards during import. Each row
 * matches how an imported card is identified, the duplicate-check mode, and whether its name, card
 * id and record id are blank or match existing cards; it then yields an OK, error or warning
 * message plus a way to obtain the card. The IdentifierRules property fills the static
 * IDENTIFIER_RULES list on first access under _lock by running InitializeIdentifierRules. That
 * method adds every row through AddCardRule, with Message turning short codes into messages.
 * Because the list is static, every instance of this helper shares the same rule objects.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	using System;
	using System.Collections.Generic;
	using VALNEVIK.Huxley.API;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
	using VALNEVIK.Huxley.API.Services.Entities;
	using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
	using VALNEVIK.Huxley.Services.API.Core;

	
	/// <summary>
	/// Personal-card variant of CardValidationHelper: it supplies the identifier rule table and
	/// creates personal cards, while the base class drives validation with them.
	/// </summary>
	internal class CardPersonalValidationHelper : CardValidationHelper
	{
		#region Identifier Rules ...
		/// <summary>
		/// Shared by all instances and filled lazily by InitializeIdentifierRules; it stays null
		/// until IdentifierRules is first read.
		/// </summary>
		private static IList<CardRule> IDENTIFIER_RULES;

		/// <summary>
		/// Passes the company file and validation manager straight to the base class and then tags
		/// this helper as handling personal cards.
		/// </summary>
		public CardPersonalValidationHelper(ISAPICompanyFile companyFile, ImportValidationManager<ICard> validationManager)
			: base(companyFile, validationManager)
		{
			// Set after the base constructor has run, so anything the base constructor does runs
			// before CardType holds PersonalCard.
			this.CardType = CardType.PersonalCard;
		}

		/// <summary>
		/// Left empty: personal cards add no rules beyond those the base class sets up, and this
		/// helper's only table is the identifier table below.
		/// </summary>
		protected override void InitializeCardTypeSpecificRules()
		{
		}

		/// <summary>
		/// The service arrives typed as IIntCardService but must also implement ICardService,
		/// because the cast below throws InvalidCastException otherwise.
		/// </summary>
		protected override ICard InternalCreateNewCard(IIntCardService serv)
		{			
			// Always produces a personal card, whatever card type the imported row mentions, which
			// matches the CardType fixed in the constructor.
			return ((ICardService)serv).GetNewPersonal();
		}

		/// <summary>
		/// Lazily built, shared rule table; the first caller pays the cost of building roughly a
		/// hundred rules and later callers get the same list.
		/// </summary>
		protected override IList<CardRule> IdentifierRules
		{
			get
			{
				// Takes the same _lock that InitializeIdentifierRules takes, so two helpers
				// created on different threads cannot both build the table at once.
				lock (_lock)
				{
					// Rebuilds when the list is missing or empty. Once filled it is reused, so
					// changes to the rows below only take effect on a fresh run.
					if (IDENTIFIER_RULES == null || IDENTIFIER_RULES.Count == 0)
						InitializeIdentifierRules();

					// Returns the live static list rather than a copy, so callers share and see
					// the same rule objects.
					return IDENTIFIER_RULES;
				}
			}
		}
	
		/// <summary>
		/// Creates a new list and appends the rules in a fixed order grouped by rule number. The
		/// returned list keeps this insertion order, so reordering calls changes the order callers
		/// see. The three status arguments are, in order, the name, card id and record id statuses.
		/// </summary>
		private static void InitializeIdentifierRules()
		{
			// Monitor locks are re-entrant, so re-taking _lock here while IdentifierRules already
			// holds it does not deadlock.
			lock (_lock)
			{
				// AddCardRule appends to this field, so it must be assigned before any AddCardRule
				// call below.
				IDENTIFIER_RULES = new List<CardRule>();

				// With all three identifiers blank and no duplicate check, there is nothing to
				// identify a card by. Each IdentifyBy value gets its own error: CardId gives E8
				// (032), RecordId gives E15 (076) and LinkedES gives E38 (164). None of them
				// returns a card.
				AddCardRule("032", IdentifyBy.CardId, DuplicateCheckMode.None, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null, Message("E8", GetCard.Null));
				AddCardRule("076", IdentifyBy.RecordId, DuplicateCheckMode.None, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null, Message("E15", GetCard.Null));
				AddCardRule("164", IdentifyBy.LinkedES, DuplicateCheckMode.None, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null, Message("E38", GetCard.Null));

				// Group 035 covers a card identified by CardId with only a name given. For ById,
				// an existing same-type name is E9 and no match creates a new card. For ByName, an
				// existing match is reused through GetCard.ByName and no match creates a new card.
				// For Never, any non-blank name just creates a new card.
				AddCardRule("035.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("035.a.2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("035.b.1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
				AddCardRule("035.b.2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("035.c", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.NotBlank, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

				// Group 039 covers only a card id given. ById reports E9 when any card holds the
				// id and E10 when none does. ByName reuses the card by id only when it is the same
				// type; a different type gives E11 and no card gives E10. Never always gives E10.
				// Note that 039.b.2 is added before 039.b.1.
				AddCardRule("039.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("039.a.2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E10", GetCard.Null));
				AddCardRule("039.b.2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
				AddCardRule("039.b.1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("039.b.3", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E10", GetCard.Null));
				AddCardRule("039.c", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.Blank, IdStatus.NotBlank, IdStatus.Blank, null, Message("E10", GetCard.Null));

				// Group 043 mirrors 039 for a record id given alone. The differences are that a
				// different-type match gives E12 instead of E11 and that a same-type match is
				// fetched through GetCard.ByRecordId.
				AddCardRule("043.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E9", GetCard.Null));
				AddCardRule("043.a.2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("043.b.2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
				AddCardRule("043.b.1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("043.b.3", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("043.c", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.Blank, IdStatus.Blank, IdStatus.NotBlank, null, Message("E10", GetCard.Null));

				// Group 047 covers a name and a card id without a record id. When a new card is
				// created but the card id is already used by any card, the outcome is warning W13
				// plus the DefaultCardId action. For example, with ById mode, a new name and a
				// taken id, rule 047.a.2-2 applies rather than 047.a.2-1.
				AddCardRule("047.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("047.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("047.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("047.b.1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
				AddCardRule("047.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("047.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("047.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.ExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("047.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.ExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("047.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("047.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());

				// Group 052 is group 035 with a non-blank record id added. The outcomes match 035
				// row for row, so the record id does not change the result when a name is present
				// and the card id is blank.
				AddCardRule("052.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("E9", GetCard.Null));
				AddCardRule("052.a.2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("052.b.1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.ByName));
				AddCardRule("052.b.2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("052.c", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.NotBlank, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

				// Group 056 covers a card id and a record id without a name. Under ByName with a
				// same-type record match, the DifferentCardsFound flag decides the result. False
				// means the card is fetched by record id (056.b.1-1); true means E10 (056.b.1-2).
				// These two are the only rules in the table that set this flag; every other rule
				// passes null.
				AddCardRule("056.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("E9", GetCard.Null));
				AddCardRule("056.a.2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E10", GetCard.Null));
				AddCardRule("056.a.3", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("056.b.1-1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.ExistingSameType, false, Message("OK", GetCard.ByRecordId));
				AddCardRule("056.b.1-2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.ExistingSameType, true, Message("E10", GetCard.Null));
				AddCardRule("056.b.1-3", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("056.b.2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E10", GetCard.Null));
				AddCardRule("056.b.3", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("056.c", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.Blank, IdStatus.NotBlank, IdStatus.NotBlank, null, Message("E10", GetCard.Null));

				// Groups 062 and 063 cover a card id identification with name, card id and record
				// id all present. They follow the same pattern as 047: a reused name goes through
				// GetCard.ByName, and a new card whose card id is already taken gets W13 plus
				// DefaultCardId.
				AddCardRule("062.a.1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.NotBlank, null, Message("E9", GetCard.Null));
				AddCardRule("062.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("062.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("063.b.1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.NotBlank, null, Message("OK", GetCard.ByName));
				AddCardRule("063.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("063.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("063.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.ExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("063.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.ExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("063.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("063.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.Never, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
	 
				// From here the rows use IdentifyBy.RecordId. Group 079 has a name only, and its
				// outcomes equal those of group 035 for ById and ByName. The RecordId and LinkedES
				// sections have no DuplicateCheckMode.Never rows.
				AddCardRule("079.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("079.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("079.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
				AddCardRule("079.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

				// Group 083 covers a card id only, identified by record id. Its results equal
				// group 039 for ById and ByName: E9, E10, E11, or reuse through GetCard.ByCardId.
				AddCardRule("083.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("083.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E10", GetCard.Null));
				AddCardRule("083.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("083.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
				AddCardRule("083.b.3", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E10", GetCard.Null));

				// Group 087 covers a record id only. It matches group 043: E9 or E10 under ById;
				// under ByName, reuse by record id, E12 for a different type, or E10.
				AddCardRule("087.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E9", GetCard.Null));
				AddCardRule("087.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("087.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("087.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
				AddCardRule("087.b.3", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));

				// Group 092 adds a non-blank name to group 083. Where 083 failed with E10 on no
				// match, a name being present turns that into a new card. For example, 083.a.2
				// gives E10 but 092.a.2 gives OK with GetCard.NewCard.
				AddCardRule("092.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("092.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("092.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("092.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
				AddCardRule("092.b.3", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

				// Group 097 does the same for the record id: 087's E10 on no match becomes a new
				// card once a name is supplied.
				AddCardRule("097.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E9", GetCard.Null));
				AddCardRule("097.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));
				AddCardRule("097.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("097.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
				AddCardRule("097.b.3", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

				// Group 101 covers a card id and a record id without a name, so a missing match
				// still ends in E10. A same-type card id match under ByName is reused by card id.
				AddCardRule("101.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("E9", GetCard.Null));
				AddCardRule("101.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("E10", GetCard.Null));
				AddCardRule("101.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.NotBlank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("101.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.NotBlank, null, Message("E11", GetCard.Null));
				AddCardRule("101.b.3", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("E10", GetCard.Null));

				// Group 106 has all three identifiers under IdentifyBy.RecordId. With a name
				// present, an unmatched card id leads to a new card, while an existing one gives
				// E9 (ById) or reuse by card id (ByName).
				AddCardRule("106.a.1", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("E9", GetCard.Null));
				AddCardRule("106.a.2", IdentifyBy.RecordId, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
				AddCardRule("106.b.1", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.NotBlank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("106.b.2", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.NotBlank, null, Message("E11", GetCard.Null));
				AddCardRule("106.b.3", IdentifyBy.RecordId, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.NotExistingSameType, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

				// From here the rows use IdentifyBy.LinkedES. Groups 167 to 185 repeat, row for
				// row, the outcomes of the RecordId groups 079 to 097 for the same status
				// combinations.
				AddCardRule("167.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("167.a.2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("167.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
				AddCardRule("167.b.2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

				// Group 171 covers a card id only, with the same results as 083.
				AddCardRule("171.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("171.a.2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E10", GetCard.Null));
				AddCardRule("171.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("171.b.2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
				AddCardRule("171.b.3", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E10", GetCard.Null));

				// Group 175 covers a record id only, with the same results as 087.
				AddCardRule("175.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E9", GetCard.Null));
				AddCardRule("175.a.2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("175.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("175.b.2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
				AddCardRule("175.b.3", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));

				// Group 180 covers a name and a card id; as in 092, a name being present turns a
				// missing match into a new card.
				AddCardRule("180.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E9", GetCard.Null));
				AddCardRule("180.a.2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
				AddCardRule("180.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
				AddCardRule("180.b.2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
				AddCardRule("180.b.3", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

				// Group 185 covers a name and a record id; as in 097, no match with a name present
				// creates a new card.
				AddCardRule("185.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E9", GetCard.Null));
				AddCardRule("185.a.2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));
				AddCardRule("185.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("185.b.2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
				AddCardRule("185.b.3", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

				// Group 189 covers a card id and a record id without a name. Under ById, only an
				// existing same-type record gives E9; a different type or no match gives E10.
				// Under ByName, only a same-type record is reused.
				AddCardRule("189.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("E9", GetCard.Null));
				AddCardRule("189.a.2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E10", GetCard.Null));
				AddCardRule("189.a.3", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));
				AddCardRule("189.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("189.b.2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E10", GetCard.Null));
				AddCardRule("189.b.3", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E10", GetCard.Null));

				// Group 195 covers all three identifiers under LinkedES. A new card whose card id
				// is taken by any card gets W13 and DefaultCardId, as in the CardId groups.
				AddCardRule("195.a.1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("E9", GetCard.Null));
				AddCardRule("195.a.2-1", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotExistingSameType, null, Message("OK", GetCard.NewCard));
				AddCardRule("195.a.2-2", IdentifyBy.LinkedES, DuplicateCheckMode.ById, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.NotExistingSameType, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
				AddCardRule("195.b.1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
				AddCardRule("195.b.2-1", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotExistingSameType, null, Message("OK", GetCard.NewCard));
				AddCardRule("195.b.2-2", IdentifyBy.LinkedES, DuplicateCheckMode.ByName, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.NotExistingSameType, null, Message("W13", GetCard.NewCard), h => h.DefaultCardId());
			}
		}

		/// <summary>
		/// Maps a short code used in the table to a validation message, passing the card lookup
		/// strategy through unchanged. OK goes through CardValidationHelper.OK, E codes through
		/// Error and W13 through Warning.
		/// </summary>
		private static CardValidationMessage Message(string erroNumber, GetCard getCardBy)
		{
			// Matching is case-insensitive by upper-casing the input, so "ok" and "OK" give the
			// same result. A null code throws NullReferenceException here, before the switch.
			switch (erroNumber.ToUpper())
			{
				case "OK":
					return CardValidationHelper.OK(getCardBy);

				case "E8":
					return Error(ValidationCodes.InvalidNewCardIdProcess, getCardBy);

				case "E9":
					return Error(ValidationCodes.ImportFailoverAlreadyExists, getCardBy);

				case "E10":
					return Error(ValidationCodes.ImportFailoverNotFound, getCardBy);

				case "E11":
					return Error(ValidationCodes.ImportFailoverFoundDifferentNameType, getCardBy);

				case "E12":
					return Error(ValidationCodes.ImportFailoverFoundDifferentId, getCardBy);

				case "E15":
					return Error(ValidationCodes.InvalidNewCardIdRecordId, getCardBy);

				case "E38":
					return Error(ValidationCodes.InvalidNewCardIdLinkedESCardId, getCardBy);

				case "W13":
					return Warning(ValidationCodes.DefaultCardIdWarning, getCardBy); 

				// Any code not listed throws. Every code used in InitializeIdentifierRules
				// therefore needs a case here, or building the table fails with ArgumentException.
				default: 
					throw new ArgumentException("Error number not defined: " + erroNumber, "erroNumber");
			}
		}

		/// <summary>
		/// Builds one rule without a follow-up action and appends it to IDENTIFIER_RULES. It is
		/// called only while the table is being built, after that list has been created. The
		/// parameter order is name, card id, record id status, while the initializer lists card id
		/// first.
		/// </summary>
		private static CardRule AddCardRule(string ruleNumber, IdentifyBy identifyBy, DuplicateCheckMode mode,
			IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus, bool? cardIdRecordIdDiffCard,
			CardValidationMessage message)
		{
			// Action is explicitly null here; the overload below sets it afterwards for rules that
			// need one.
			CardRule rule = new CardRule {
				RuleNumber = ruleNumber, 
				IdentifyBy = identifyBy,
				DuplicateCheckMode = mode,
				CardIdStatus = cardIdStatus,
				NameStatus = nameStatus,
				RecordIdStatus = recordIdStatus,
				DifferentCardsFound = cardIdRecordIdDiffCard,
				Message = message,
				Action = null
			};

			// Appending here means the order of AddCardRule calls is the order of the rule list.
			IDENTIFIER_RULES.Add(rule);
			return rule;
		}

		/// <summary>
		/// Overload for rules that also run an action on the helper. In the table, every W13 rule,
		/// and only those, passes h =&gt; h.DefaultCardId().
		/// </summary>
		private static CardRule AddCardRule(string ruleNumber, IdentifyBy identifyBy, DuplicateCheckMode mode,
			IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus, bool? cardIdRecordIdDiffCard,
			CardValidationMessage message, Action<CardValidationHelper> action)
		{
			// Delegates to the first overload so the rule is built and appended in one place; only
			// the Action is added afterwards, on the same object already in the list.
			CardRule rule = AddCardRule(ruleNumber, identifyBy, mode, nameStatus, cardIdStatus, recordIdStatus, cardIdRecordIdDiffCard, message);
			rule.Action = action;

			return rule;
		}

		#endregion
	}
}
