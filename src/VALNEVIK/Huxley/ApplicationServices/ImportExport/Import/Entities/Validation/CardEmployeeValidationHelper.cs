#region Using Directives

using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// Validation helper for employee cards. It supplies the employee identifier-rule table and
	/// creates new employee cards, and leaves the rest to CardValidationHelper. The table is
	/// static, so every instance reads the same rows, whatever company file or validation manager
	/// it was built with.
	/// </summary>
	internal class CardEmployeeValidationHelper : CardValidationHelper
	{
		#region Constructors

		/// <summary>
		/// The base constructor runs before this body, so while the base constructor runs, this
		/// class has not yet set CardType to Employee.
		/// </summary>
		public CardEmployeeValidationHelper(ISAPICompanyFile companyFile, ImportValidationManager<ICard> validationManager)
			: base(companyFile, validationManager)
		{
			// The enum is fully qualified because this class also has a member named CardType.
			CardType = API.Entities.CardType.Employee;
		}


		/// <summary>
		/// Empty, so no card-type-specific rules are added for employees.
		/// </summary>
		protected override void InitializeCardTypeSpecificRules()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates the blank card used when a rule's GetCard is NewCard.
		/// </summary>
		protected override ICard InternalCreateNewCard(IIntCardService serv)
		{
			// The cast throws InvalidCastException when serv does not implement ICardService. A
			// null serv casts to null, and the call then throws NullReferenceException.
			return ((ICardService)serv).GetNewEmployee();
		}

		#endregion

		#region Identifier rules

		/// <summary>
		/// Shared by all instances and null until first read. It is written only inside
		/// InitializeIdentifierRules while _lock is held.
		/// </summary>
		private static IList<CardRule> IDENTIFIER_RULES;

		/// <summary>
		/// Employee identifier rules, built on first read and then reused by every instance.
		/// </summary>
		protected override IList<CardRule> IdentifierRules
		{
			get
			{
				// The lock is held for the whole read, so no caller gets the list while another
				// thread is still filling it. InitializeIdentifierRules locks the same object
				// again. A C# lock can be re-entered by the thread that holds it, so the nested
				// lock does not deadlock. _lock is used from a static method, so it is static, and
				// every instance waits on the same object.
				lock (_lock)
				{
					// An empty list also triggers a build, not only a null one. After a complete
					// build the list holds many rows, so this branch normally runs once per
					// process.
					if (IDENTIFIER_RULES == null || IDENTIFIER_RULES.Count == 0)
					{
						// Message throws ArgumentException for an unknown code. That exception
						// comes out of this getter on the first read, not later while a record is
						// being validated.
						InitializeIdentifierRules();
					}
					// This returns the shared list itself, not a copy. Any change a caller makes
					// to it changes the rules for every employee helper.
					return IDENTIFIER_RULES;
				}
			}
		}


		/// <summary>
		/// Builds the employee identifier-rule table. Each row gives a rule number, an IdentifyBy
		/// and a DuplicateCheckMode, then three IdStatus values in the fixed order name, card ID,
		/// record ID. After those come an optional different-cards flag, the message and an
		/// optional action. The first three rows cover a blank identifier for each IdentifyBy:
		/// CardId gives E8, RecordId gives E16 and UniqueCardId gives E123. In this table every
		/// error row passes GetCard.Null. Every OK or warning row names a way to get the card:
		/// NewCard, ByName, ByCardId or ByRecordId. Rows are kept in the order they are added here.
		/// </summary>
		private static void InitializeIdentifierRules()
		{
			// This lock is re-entered when the getter calls in, and it is taken fresh when the
			// method is called directly. Either way the whole build runs under _lock.
			lock (_lock)
			{
				// The list must be assigned before any AddCardRule call, because AddCardRule
				// appends to IDENTIFIER_RULES directly and would hit a null list otherwise.
				// Replacing the list rather than clearing it means a second call rebuilds the
				// table instead of appending a second copy of every row.
				IDENTIFIER_RULES = new List<CardRule>();

				// Rule 34: Identify by: Card Id, Mode: -, CardId Status: BLANK 
				// -----------------------------------------------------------------------------------------
				AddCardRule("34", IdentifyBy.CardId, DuplicateCheckMode._________, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null,
							Message("E8", GetCard.Null));

				// Rule 79: Identify by: Record Id, Mode: -, Record ID Status: BLANK 
				// -----------------------------------------------------------------------------------------
				AddCardRule("79", IdentifyBy.RecordId, DuplicateCheckMode._________, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null,
							Message("E16", GetCard.Null));

				// Rule 340: Identify by: UniqueCardId, Status: -, CardId Status: Blank 
				// -----------------------------------------------------------------------------------------
				AddCardRule("340", IdentifyBy.UniqueCardId, DuplicateCheckMode._________, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null,
							Message("E123", GetCard.Null));

				
				// Rule 37.a.1: Identify by: CardId, Mode: NameOrCardIdAreUnique, Name Status: EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("37.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 37.a.2: Identify by: CardId, Mode: NameOrCardIdAreUnique, Name Status: NOT EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("37.a.2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));

				// Rule 37.b.1: Identify by: CardId, Mode: CardIdIsUnique, Name Status: EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("37.b.1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.ByName));

				// Rule 37.b.2: Identify by: CardId, Mode: CardIdIsUnique, Name Status: NOT EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("37.b.2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));

				// Rule 37.c.1: Identify by: CardId, Mode: NameIsUnique, Name Status: EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("37.c.1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));

				// Rule 37.c.2: Identify by: CardId, Mode: NameIsUnique, Name Status: NOT EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("37.c.2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 41.a.1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, CardId Status: EXISTING ANY
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 41.a.2: Identify by: Card Id, Mode: NameOrCardIdAreUnique, CardId Status: EXISTING NOT
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.a.2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 41.b.1: Identify by: Card Id, Mode: CardIdIsUnique, CardId Status: EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.b.1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 41.b.2: Identify by: Card Id, Mode: CardIdIsUnique, CardId Status: EXISTING DIFFERENT
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.b.2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null,
							Message("E11", GetCard.Null));

				// Rule 41.b.3: Identify by: Card Id, Mode: CardIdIsUnique, CardId Status: EXISTING NONE
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.b.3", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 41.c.1: Identify by: Card Id, Mode: NameIsUnique, CardId Status: EXISTING ANY
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.c.1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("E10", GetCard.Null));

				// Rule 41.c.2: Identify by: Card Id, Mode: NameIsUnique, CardId Status: EXISTING NONE
				// -----------------------------------------------------------------------------------------
				AddCardRule("41.c.2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 45.a.1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Record ID Status: EXISTING ANY
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 45.a.2: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Record ID Status: EXISTING NONE
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.a.2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 45.b.1: Identify by: Card Id, Mode: CardIdIsUnique, Record ID Status: EXISTING SAME TYPE
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.b.1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));

				// Rule 45.b.2: Identify by: Card Id, Mode: CardIdIsUnique, Record ID Status: EXISTING DIFFERENT
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.b.2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 45.b.3: Identify by: Card Id, Mode: CardIdIsUnique, Record ID Status: EXISTING NONE
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.b.3", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 45.c.1: Identify by: Card Id, Mode: NameIsUnique, Record ID Status: EXISTING ANY
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.c.1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null,
							Message("E10", GetCard.Null));

				// Rule 45.c.2: Identify by: Card Id, Mode: NameIsUnique, Record ID Status: EXISTING NONE
				// -----------------------------------------------------------------------------------------
				AddCardRule("45.c.2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 49.a.1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 49.a.2: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Not Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.a.2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 49.b.1: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.b.1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null,
							Message("OK", GetCard.ByName));

				// Rule 49.b.2-1: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK, 1 match
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));

				// Rule 49.b.2-2: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK, 1 match
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });


				// Rule 49.c.1-1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Existing Same Type, CardId Status: Existing Same Type, CardId Status: Not Blank, 1 match
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.ExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));

				// Rule 49.c.1-2: Identify by: Card Id, Mode: NameIsUnique, Name Status: Existing Same Type, CardId Status: Existing Same Type, CardId Status: Not Blank, 1 match
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.ExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });

				// Rule 49.c.2-1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK, 1 match
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));

				// Rule 49.c.2-1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK, 1 match
				// -----------------------------------------------------------------------------------------
				AddCardRule("49.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });


				// Rule 54.a.1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("54.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null,
							Message("E9", GetCard.Null));

				// Rule 54.a.2: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Not Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("54.a.2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));


				// Rule 54.b.1: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("54.b.1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null,
							Message("OK", GetCard.ByName));

				// Rule 54.b.2: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("54.b.2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));


				// Rule 54.c.1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("54.c.1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));

				// Rule 54.c.2: Identify by: Card Id, Mode: NameIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("54.c.2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));


				// Rule 58.a.1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Existing any
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingSameType, null,
							Message("E9", GetCard.Null));

				// Rule 58.a.2: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Existing different type
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.a.2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null,
							Message("E10", GetCard.Null));

				// Rule 58.a.3: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: None
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.a.3", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 58.b.1-1: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: EXISTING ANY SAME TYPE, not name matching
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.b.1-1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.ExistingSameType, false,
							Message("OK", GetCard.ByRecordId));

				// Rule 58.b.1-2: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: EXISTING ANY SAME TYPE, card with name matching
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.b.1-2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.ExistingSameType, true,
							Message("E10", GetCard.Null));

				// Rule 58.b.1-3: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: NONE
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.b.1-3", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));


				// Rule 58.b.2: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Existing different type
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.b.2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 58.b.3: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: None
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.b.3", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 58.c.1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Blank, CardId Status: Existing any
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.c.1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingAny, null,
							Message("E10", GetCard.Null));

				// Rule 58.c.2: Identify by: Card Id, Mode: NameIsUnique, Name Status: Blank, CardId Status: None
				// -----------------------------------------------------------------------------------------
				AddCardRule("58.c.2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 64.a.1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.a.1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.NotBlank, null,
							Message("E9", GetCard.Null));

				// Rule 64.a.2-1: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));

				// Rule 64.a.2-2: Identify by: Card Id, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });


				// Rule 64.b.1: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.b.1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.NotBlank, null,
							Message("OK", GetCard.ByName));

				// Rule 64.b.2-1: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));

				// Rule 64.b.2-2: Identify by: Card Id, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null,
							Message("W13", GetCard.NewCard),
							h => { h.IgnoreCardId(); });


				// Rule 64.c.1-1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.ExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));

				// Rule 64.c.1-2: Identify by: Card Id, Mode: NameIsUnique, Name Status: Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.ExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });


				// Rule 64.c.2-1: Identify by: Card Id, Mode: NameIsUnique, Name Status: Not Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));

				// Rule 64.c.2-2: Identify by: Card Id, Mode: NameIsUnique, Name Status: Not Existing Same Type, CardId Status: NOT BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("64.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.NameIsUnique, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });


				// Rule 82.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("82.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 82.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Not Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("82.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 82.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("82.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.ByName));

				// Rule 82.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("82.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 86.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("86.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 86.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("86.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 86.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("86.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 86.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("86.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null,
							Message("E10", GetCard.Null));

				// Rule 86.b.3: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("86.b.3", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 90.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("90.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 90.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("90.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 90.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("90.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));

				// Rule 90.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("90.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 90.b.3: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("90.b.3", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 95.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("95.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 95.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("95.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 95.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("95.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.Blank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 95.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("95.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.Blank, null,
							Message("E11", GetCard.Null));

				// Rule 95.b.3: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("95.b.3", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 100.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("100.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 100.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("100.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("OK", GetCard.NewCard));


				// Rule 100.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("100.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));

				// Rule 100.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("100.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 100.b.3: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("100.b.3", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("OK", GetCard.NewCard));


				// Rule 104.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("104.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.NotBlank, null,
							Message("E9", GetCard.Null));

				// Rule 104.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("104.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("E10", GetCard.Null));


				// Rule 104.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("104.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.NotBlank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 104.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("104.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.NotBlank, null,
							Message("E11", GetCard.Null));

				// Rule 104.b.3: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("104.b.3", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("E10", GetCard.Null));


				// Rule 109.a.1: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("109.a.1", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.NotBlank, null,
							Message("E9", GetCard.Null));

				// Rule 109.a.2: Identify by: Employee PID, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("109.a.2", IdentifyBy.RecordId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));


				// Rule 109.b.1: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("109.b.1", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.NotBlank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 109.b.2: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("109.b.2", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.NotBlank, null,
							Message("E11", GetCard.Null));

				// Rule 109.b.3: Identify by: Employee PID, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("109.b.3", IdentifyBy.RecordId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotBlank, null,
							Message("OK", GetCard.NewCard));


				// Rule 344.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("344.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 344.a.2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("344.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 344.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("344.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.ByName));

				// Rule 344.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Existing Same Type, CardId Status: BLANK
				// -----------------------------------------------------------------------------------------
				AddCardRule("344.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 348.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("348.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 348.a.2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("348.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 348.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("348.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 348.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("348.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null,
							Message("E11", GetCard.Null));

				// Rule 348.b.3: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("348.b.3", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("E10", GetCard.Null));


				// Rule 352.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee Record Id Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("352.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 352.a.2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee Record Id Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("352.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 352.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee Record Id Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("352.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));

				// Rule 352.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee Record Id Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("352.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 352.b.3: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee Record Id Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("352.b.3", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 357.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("357.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.Blank, null,
							Message("E9", GetCard.Null));

				// Rule 357.a.2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("357.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 357.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("357.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.Blank, null,
							Message("OK", GetCard.ByCardId));

				// Rule 357.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("357.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.Blank, null,
							Message("E11", GetCard.Null));

				// Rule 357.b.3: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("357.b.3", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null,
							Message("OK", GetCard.NewCard));


				// Rule 362.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("362.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 362.a.2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("362.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("OK", GetCard.NewCard));


				// Rule 362.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("362.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));

				// Rule 362.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("362.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 362.b.3: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("366.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null,
							Message("OK", GetCard.NewCard));


				// Rule 366.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("366.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 366.a.2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("366.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 366.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("366.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId));

				// Rule 366.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("366.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 366.b.3: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("366.b.3", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null,
							Message("E10", GetCard.Null));


				// Rule 372.a.1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("372.a.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingAny, null,
							Message("E9", GetCard.Null));

				// Rule 372.a.2-1: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("372.a.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.ExistingNone, null,
							Message("W14", GetCard.NewCard),
							h => { h.IgnoreCardId(); });

				// Rule 372.a.2-2: Identify by: UniqueCardId, Mode: NameOrCardIdAreUnique, Name Status: Not Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("372.a.3", IdentifyBy.UniqueCardId, DuplicateCheckMode.NameOrCardIdAreUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.ExistingNone, null,
							Message("OK", GetCard.NewCard));


				// Rule 372.b.1: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Same Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("372.b.1", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingSameType, null,
							Message("OK", GetCard.ByRecordId),
							h => { h.IgnoreCardId(); });

				// Rule 372.b.2: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Different Type
				// -----------------------------------------------------------------------------------------
				AddCardRule("372.b.2", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null,
							Message("E12", GetCard.Null));

				// Rule 373.b.3: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Not Existing
				// -----------------------------------------------------------------------------------------
				AddCardRule("373.b.3", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.ExistingNone, null,
							Message("OK", GetCard.NewCard));

				// Rule 372.b.4: Identify by: UniqueCardId, Mode: CardIdIsUnique, Name Status: Not Blank, CardId Status: Employee PID Existing Any
				// -----------------------------------------------------------------------------------------
				AddCardRule("372.b.4", IdentifyBy.UniqueCardId, DuplicateCheckMode.CardIdIsUnique, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.ExistingNone, null,
							Message("W14", GetCard.NewCard),
							h => { h.DefaultCardId(); });
			}
		}

		/// <summary>
		/// Appends one row with no action. It is valid only after IDENTIFIER_RULES has been
		/// assigned; with a null list the Add call throws NullReferenceException. List&lt;T&gt;.Add
		/// is not thread-safe, so call it only while _lock is held, as InitializeIdentifierRules
		/// does. The rule number is stored as given and nothing checks it against earlier rows, so
		/// a repeated number becomes a separate row.
		/// </summary>
		private static CardRule AddCardRule(string ruleNumber, IdentifyBy identifyBy, DuplicateCheckMode mode,
			IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus, bool? differentCardsFound, CardValidationMessage message)
		{
			// The object initializer assigns by property name, so the order of the lines here does
			// not matter. What matters is the parameter order (name, card ID, record ID), because
			// every table row passes the three statuses by position. DifferentCardsFound is null
			// in every row except 58.b.1-1 (false) and 58.b.1-2 (true). Those two rows differ only
			// in this flag.
			CardRule rule = new CardRule
								{
									RuleNumber = ruleNumber,
									IdentifyBy = identifyBy,
									DuplicateCheckMode = mode,
									CardIdStatus = cardIdStatus,
									NameStatus = nameStatus,
									RecordIdStatus = recordIdStatus,
									DifferentCardsFound = differentCardsFound,
									Message = message,
									Action = null
								};
			// The caller's lock guards this Add. It adds one entry per call, with no
			// de-duplication.
			IDENTIFIER_RULES.Add(rule);
			// The row is returned so the action overload can attach its delegate. The table rows
			// ignore the return value.
			return rule;
		}

		/// <summary>
		/// Same row as the other overload, plus an Action&lt;CardValidationHelper&gt; stored on the
		/// rule. In the table every W13 and W14 row passes one, either DefaultCardId or
		/// IgnoreCardId. 372.b.1 is the only OK row that passes one.
		/// </summary>
		private static CardRule AddCardRule(string ruleNumber, IdentifyBy identifyBy, DuplicateCheckMode mode,
			IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus, bool? differentCardsFound, CardValidationMessage message, Action<CardValidationHelper> action)
		{
			// The row is added to the list before Action is set. Because all of this happens under
			// the caller's lock, no reader can see the row without its action.
			CardRule rule = AddCardRule(ruleNumber, identifyBy, mode, nameStatus, cardIdStatus, recordIdStatus,
				differentCardsFound, message);
			// This overwrites the null that the other overload assigned. Passing a null action
			// leaves the rule exactly as the other overload would.
			rule.Action = action;
			// Same return value as the base overload, now with Action set.
			return rule;
		}

		/// <summary>
		/// Maps a short code to a validation message. For example, Message("W14", GetCard.NewCard)
		/// gives Warning(Card_ImportWarnNoRecordIdFoundUniqueCardId, NewCard), and Message("E10",
		/// GetCard.Null) gives Error(Card_ImportCardIdNotFound, Null). It runs while the table is
		/// built, so a mistyped code fails on the first read of IdentifierRules for the whole
		/// process, not for a single record.
		/// </summary>
		private static CardValidationMessage Message(string erroNumber, GetCard getCardBy)
		{
			// ToUpper makes the codes case-insensitive, so "ok" matches "OK" and "w14" matches
			// "W14". A null code throws NullReferenceException here, before the switch.
			switch (erroNumber.ToUpper())
			{
				// OK carries no validation code; only the way to get the card is passed on.
				case "OK":
					return CardValidationHelper.OK(getCardBy);
				// E codes produce errors through CardValidationHelper.Error, each with its own
				// ValidationCodes member.
				case "E5":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportNoName, getCardBy);
				// E8 is the blank-identifier error for CardId.
				case "E8":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportNoCardId, getCardBy);
				// E9 reports Card_ImportCardIdExists. In this table every row with mode
				// NameOrCardIdAreUnique that produces an error and has a name, card ID or record
				// ID status other than Blank/NotBlank/ExistingNone uses E9.
				case "E9":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportCardIdExists, getCardBy);
				// E10 is the most common error in the table. It is used for ExistingNone statuses
				// and for several NameIsUnique combinations.
				case "E10":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportCardIdNotFound, getCardBy);
				case "E11":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportDuplicateName, getCardBy);
				case "E12":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportDuplicateCardId, getCardBy);
				// E16 is the blank-identifier error for RecordId.
				case "E16":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportNoRecordId, getCardBy);
				// E123 is the blank-identifier error for UniqueCardId, the counterpart of E8 for
				// CardId and E16 for RecordId.
				case "E123":
					return CardValidationHelper.Error(ValidationCodes.Card_ImportUniqueCardIdNotIdentified, getCardBy);
				// W codes produce warnings rather than errors. Every warning row in the table also
				// passes GetCard.NewCard and an action.
				case "W13":
					return CardValidationHelper.Warning(ValidationCodes.Card_ImportWarnRecordIdFoundNotUniqueCardId, getCardBy);
				// W14 is the warning most rows use. It is paired with DefaultCardId in every row
				// except 372.a.2, which uses IgnoreCardId.
				case "W14":
					return CardValidationHelper.Warning(ValidationCodes.Card_ImportWarnNoRecordIdFoundUniqueCardId, getCardBy);
				default:
					// The parameter name is written as "erroNumber" to match the declared
					// parameter. Renaming the parameter without changing this string makes the
					// exception name a parameter that does not exist.
					throw new ArgumentException("Error number not defined: " + erroNumber, "erroNumber");
			}
		}

		#endregion
	}
}
