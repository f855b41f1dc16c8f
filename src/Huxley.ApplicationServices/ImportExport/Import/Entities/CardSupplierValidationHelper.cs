/*
 * Supplies the supplier-specific parts of card import validation, layered on the customer helper
 * it derives from. It holds a static table of identifier rules, creates supplier cards, and checks
 * the purchase layout and payment method fields. The rule table is a static list built on the
 * first read of IdentifierRules while holding _lock, and every instance shares it. Each row pairs
 * an identify-by setting, a duplicate-check mode, and the statuses of name, card ID and record ID
 * with a message, a lookup choice and an optional follow-up action. The field validators rewrite
 * the incoming value in place through a ref parameter and report problems through e.Result.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.ErrorCodes;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.Services.API.Core;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;

    /// <summary>
    /// Reuses the customer helper's behaviour and replaces only the supplier-specific pieces: the
    /// identifier rule table, new-card creation, and the layout and payment method checks. The tax
    /// reporting helper at the end is also supplier-specific.
    /// </summary>
    internal class CardSupplierValidationHelper : CardCustomerValidationHelper
    {
        /// <summary>
        /// Shared by every instance in the process. It is null until the first IdentifierRules read
        /// and is filled in place by InitializeIdentifierRules. The getter rebuilds it whenever it
        /// is null or has no rows.
        /// </summary>
        private static IList<CardRule> IDENTIFIER_RULES;

        /// <summary>
        /// All arguments go unchanged to the customer helper's constructor. The base constructor
        /// runs before this body, so any code in the base constructor that reads CardType still
        /// sees the value it had before Supplier was assigned.
        /// </summary>
        public CardSupplierValidationHelper(ISAPICompanyFile companyFile, ImportValidationManager<ICard> validationManager, IDataCache dataCache)
            : base(companyFile, validationManager, dataCache)
        {
            this.CardType = CardType.Supplier;
        }

        /// <summary>
        /// Adds no supplier rules of its own. The override only forwards to the base, so supplier
        /// and customer share whatever card-type rules the base sets up.
        /// </summary>
        protected override void InitializeCardTypeSpecificRules()
        {
            base.InitializeCardTypeSpecificRules();
        }

        /// <summary>
        /// This is where the helper produces supplier records rather than customer records when an
        /// import row resolves to a new card. The service instance is supplied by the caller.
        /// </summary>
        protected override ICard InternalCreateNewCard(IIntCardService serv)
        {
            return serv.GetNewSupplier();
        }

        /// <summary>
        /// Uses lazy, thread-guarded initialisation. The first reader builds the table and later
        /// readers get the same list. Because C# locks are re-entrant for the same thread, the
        /// second lock taken inside InitializeIdentifierRules does not deadlock when it is reached
        /// from here.
        /// </summary>
        protected override IList<CardRule> IdentifierRules
        {
            get
            {
                lock (_lock)
                {
                    // An empty list counts as uninitialised too, so a table emptied elsewhere is
                    // rebuilt on the next read rather than returned empty.
                    if (IDENTIFIER_RULES == null || IDENTIFIER_RULES.Count == 0)
                    {
                        InitializeIdentifierRules();
                    }

                    return IDENTIFIER_RULES;
                }
            }
        }

        /// <summary>
        /// Builds the full decision table in listing order. AddCardRule takes the statuses in the
        /// order name, card ID, record ID, not in the order the region titles suggest. For example,
        /// row 20.a.1 means: identify by card ID, AllowBoth, name ExistingSameType, card ID and
        /// record ID blank, giving error E7 and no card. Messages are resolved through Message
        /// while the table is built, so an undefined code throws here, on the first IdentifierRules
        /// read.
        /// </summary>
        private static void InitializeIdentifierRules()
        {
            lock (@_lock)
            {
                // The field is replaced before any row is added, so AddCardRule, which writes
                // straight into IDENTIFIER_RULES, always appends to this fresh list.
                IDENTIFIER_RULES = new List<CardRule>();

                #region IdentifyBy.CardId

                // With duplicates disallowed and all three identifiers blank, a row identified by
                // card ID gets E6, which maps to ImportEmptyCardId. Within this region the letter
                // after the first number tracks the mode: a is AllowBoth, b is AllowName and c is
                // AllowId.
                AddCardRule("18", IdentifyBy.CardId, DuplicateCheckMode.Disallow, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null, Message("E6", GetCard.Null));

                // Name only supplied. Under AllowBoth, a name already used by a supplier is
                // rejected with E7, while an unused name creates a new card. The b rows below look
                // the card up by name instead, and the c rows always create a new card.
                AddCardRule("20.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("20.a.2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("20.b.1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
                AddCardRule("20.b.2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("20.c.1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
                AddCardRule("20.c.2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                // Card ID only supplied. Under AllowBoth, any existing card with that ID gives E7
                // and a missing one gives E8. Under AllowName, the result depends on whether the
                // match is a supplier (OK), another card type (E11) or nothing (E8).
                AddCardRule("24.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("24.a.2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                AddCardRule("24.b.1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("24.b.2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
                AddCardRule("24.b.3", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                AddCardRule("24.c.1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E8", GetCard.Null));
                AddCardRule("24.c.2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                // Record ID only supplied. This mirrors the card ID block above, but AllowName
                // resolves the card by record ID, and a match on another card type reports E12
                // instead of E11.
                AddCardRule("28.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("28.a.2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                AddCardRule("28.b.1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
                AddCardRule("28.b.2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("28.b.3", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                AddCardRule("28.c.1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E8", GetCard.Null));
                AddCardRule("28.c.2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                // Name and card ID supplied. When a new card would otherwise collide with an
                // existing card ID, the rows carry a W10 warning and the DefaultCardId action
                // instead of failing. For example, 32.a.2-2 has a new name and a card ID that a
                // supplier already uses, so it gives W10, a new card and DefaultCardId.
                AddCardRule("32.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("32.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.NotExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
                AddCardRule("32.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());

                // Under AllowName, a known supplier name wins: the card is fetched by name and the
                // IgnoreCardId action runs, whatever the card ID status.
                AddCardRule("32.b.1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.Blank, null, Message("OK", GetCard.ByName), h => h.IgnoreCardId());
                AddCardRule("32.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
                AddCardRule("32.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.Blank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());

                // Under AllowId, every case creates a new card. Only whether the card ID already
                // belongs to a supplier decides between a plain OK and a W10 warning with
                // DefaultCardId.
                AddCardRule("32.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.ExistingSameType, IdStatus.NotExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
                AddCardRule("32.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.ExistingSameType, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());
                AddCardRule("32.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.NotExistingSameType, IdStatus.NotExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.NewCard));
                AddCardRule("32.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.NotExistingSameType, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());

                // Name and record ID supplied, card ID blank. The outcomes follow the name-only
                // block, so the record ID does not change the result in these rows.
                AddCardRule("37.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("E7", GetCard.Null));
                AddCardRule("37.a.2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

                AddCardRule("37.b.1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.ByName));
                AddCardRule("37.b.2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

                AddCardRule("37.c.1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
                AddCardRule("37.c.2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

                // Card ID and record ID supplied, name blank. Under AllowName the record ID drives
                // the lookup, and the card ID status only matters in the two 41.b.1 rows.
                AddCardRule("41.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("41.a.2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                // These are the only two rows that pass a value for differentCardsFound; every
                // other row passes null. Apart from that flag they are identical, so false yields
                // OK with a lookup by record ID and true yields E8.
                AddCardRule("41.b.1-1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.ExistingSameType, false, Message("OK", GetCard.ByRecordId));
                AddCardRule("41.b.1-2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.ExistingSameType, true, Message("E8", GetCard.Null));
                AddCardRule("41.b.1-3", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
                AddCardRule("41.b.2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("41.b.3", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                AddCardRule("41.c.1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingAny, null, Message("E8", GetCard.Null));
                AddCardRule("41.c.2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                // All three identifiers supplied. This repeats the pattern of the name and card ID
                // block: an existing supplier name gives E7 under AllowBoth or a lookup by name
                // with IgnoreCardId under AllowName, and a card ID collision on a new card gives
                // W10 with DefaultCardId.
                AddCardRule("47.a.1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.NotBlank, null, Message("E7", GetCard.Null));
                AddCardRule("47.a.2-1", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
                AddCardRule("47.a.2-2", IdentifyBy.CardId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());

                AddCardRule("47.b.1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.ExistingSameType, IdStatus.NotBlank, IdStatus.NotBlank, null, Message("OK", GetCard.ByName), h => h.IgnoreCardId());
                AddCardRule("47.b.2-1", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
                AddCardRule("47.b.2-2", IdentifyBy.CardId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());

                AddCardRule("47.c.1-1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.ExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
                AddCardRule("47.c.1-2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.ExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());
                AddCardRule("47.c.2-1", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.NotExistingSameType, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));
                AddCardRule("47.c.2-2", IdentifyBy.CardId, DuplicateCheckMode.AllowId, IdStatus.NotExistingSameType, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("W10", GetCard.NewCard), h => h.DefaultCardId());
                #endregion

                #region IdentifyBy.Name
                // Identify-by-name rows only define the AllowBoth (a) and AllowName (b) modes.
                // With duplicates disallowed and everything blank, the error is E13, which maps to
                // ImportEmptyName.
                AddCardRule("55", IdentifyBy.Name, DuplicateCheckMode.Disallow, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null, Message("E13", GetCard.Null));

                AddCardRule("57.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("57.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("57.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
                AddCardRule("57.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("61.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("61.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                AddCardRule("61.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("61.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
                AddCardRule("61.b.3", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                AddCardRule("65.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("65.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                AddCardRule("65.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
                AddCardRule("65.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("65.b.3", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                // When name and card ID are both supplied in name mode, a card ID that matches
                // nothing is accepted and a new card is created. In card ID mode the same
                // combination can produce W10 or E8 instead.
                AddCardRule("70.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("70.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("70.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("70.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
                AddCardRule("70.b.3", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("75.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("75.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

                AddCardRule("75.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
                AddCardRule("75.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("75.b.3", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

                // A blank name with card ID and record ID falls back to the card ID: AllowName
                // looks the card up by card ID, and a missing card gives E8.
                AddCardRule("79.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("E7", GetCard.Null));
                AddCardRule("79.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("E8", GetCard.Null));

                AddCardRule("79.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.NotBlank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("79.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.NotBlank, null, Message("E11", GetCard.Null));
                AddCardRule("79.b.3", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("E8", GetCard.Null));

                AddCardRule("84.a.1", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.NotBlank, null, Message("E7", GetCard.Null));
                AddCardRule("84.a.2", IdentifyBy.Name, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

                AddCardRule("84.b.1", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.NotBlank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("84.b.2", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.NotBlank, null, Message("E11", GetCard.Null));
                AddCardRule("84.b.3", IdentifyBy.Name, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.NotBlank, null, Message("OK", GetCard.NewCard));

                #endregion

                #region IdentifyBy.RecordId

                // Identify-by-record-ID rows follow the same shape. With duplicates disallowed and
                // nothing supplied, the error is E97, which maps to ImportEmptyRecordId.
                AddCardRule("95", IdentifyBy.RecordId, DuplicateCheckMode.Disallow, IdStatus.Blank, IdStatus.Blank, IdStatus.Blank, null, Message("E97", GetCard.Null));

                AddCardRule("97.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("97.a.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("97.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.ExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.ByName));
                AddCardRule("97.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotExistingSameType, IdStatus.Blank, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("101.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("101.a.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                AddCardRule("101.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("101.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
                AddCardRule("101.b.3", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("E8", GetCard.Null));

                AddCardRule("105.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("105.a.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                AddCardRule("105.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
                AddCardRule("105.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("105.b.3", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                // Name and card ID supplied in record ID mode. As in name mode, a card ID matching
                // nothing produces a new card rather than an error.
                AddCardRule("110.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.Blank, null, Message("E7", GetCard.Null));
                AddCardRule("110.a.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("110.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingSameType, IdStatus.Blank, null, Message("OK", GetCard.ByCardId));
                AddCardRule("110.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingDifferentType, IdStatus.Blank, null, Message("E11", GetCard.Null));
                AddCardRule("110.b.3", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.Blank, null, Message("OK", GetCard.NewCard));

                AddCardRule("114.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("114.a.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

                AddCardRule("114.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId));
                AddCardRule("114.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("114.b.3", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.Blank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

                AddCardRule("118.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                AddCardRule("118.a.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                // With the record ID matching a supplier, the card is fetched by record ID and the
                // IgnoreCardId action runs.
                AddCardRule("118.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId), h => h.IgnoreCardId());
                AddCardRule("118.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                AddCardRule("118.b.3", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.Blank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("E8", GetCard.Null));

                AddCardRule("124.a.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingAny, null, Message("E7", GetCard.Null));
                // This is the only W9 row. It maps to ImportCardIdExistsAndRecordIdNotExists: the
                // card ID exists but the record ID does not, so a new card is created with
                // IgnoreCardId instead of failing.
                AddCardRule("124.a.2-1", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingAny, IdStatus.ExistingNone, null, Message("W9", GetCard.NewCard), h => h.IgnoreCardId());
                AddCardRule("124.a.2-2", IdentifyBy.RecordId, DuplicateCheckMode.AllowBoth, IdStatus.NotBlank, IdStatus.ExistingNone, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard));

                AddCardRule("124.b.1", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingSameType, null, Message("OK", GetCard.ByRecordId), h => h.IgnoreCardId());
                AddCardRule("124.b.2", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingDifferentType, null, Message("E12", GetCard.Null));
                // A name plus an unmatched record ID creates a new card. IgnoreCardId runs here
                // even though the outcome is a new card.
                AddCardRule("124.b.3", IdentifyBy.RecordId, DuplicateCheckMode.AllowName, IdStatus.NotBlank, IdStatus.NotBlank, IdStatus.ExistingNone, null, Message("OK", GetCard.NewCard), h => h.IgnoreCardId());

                #endregion
            }
        }

        /// <summary>
        /// Maps the short codes used in the table to messages. OK goes to OK(getCardBy), codes
        /// starting with E build errors, and W9 and W10 build warnings, each carrying the chosen
        /// lookup. The comparison is on the upper-cased code, so "ok" and "OK" match the same case.
        /// A null code would fail on ToUpper before the switch is reached.
        /// </summary>
        private static CardValidationMessage Message(string erroNumber, GetCard getCardBy)
        {

            switch (erroNumber.ToUpper())
            {
                case "OK":
                    return OK(getCardBy);
                case "E6":
                    return Error(ValidationCodes.ImportEmptyCardId, getCardBy);
                case "E7":
                    return Error(ValidationCodes.ImportCardIdExists, getCardBy);
                case "E8":
                    return Error(ValidationCodes.ImportCardIdNotExists, getCardBy);
                case "E11":
                    return Error(ValidationCodes.ImportCardIdNotSupplier, getCardBy);
                case "E12":
                    return Error(ValidationCodes.ImportRecordIdNotSupplier, getCardBy);
                case "E13":
                    return Error(ValidationCodes.ImportEmptyName, getCardBy);
                case "E97":
                    return Error(ValidationCodes.ImportEmptyRecordId, getCardBy);
                case "W9":
                    return Warning(ValidationCodes.ImportCardIdExistsAndRecordIdNotExists, getCardBy);
                case "W10":
                    return Warning(ValidationCodes.ImportCardIdExistsDefaultUsed, getCardBy);
                default:
                    // A code missing from this switch stops table construction with this
                    // exception, naming the code that was not defined.
                    throw new System.ArgumentException("Error number not defined: " + erroNumber, "erroNumber");
            }
        }

        /// <summary>
        /// Builds one row and appends it to the static list as a side effect. It relies on
        /// InitializeIdentifierRules having already created IDENTIFIER_RULES. The returned rule is
        /// the same instance that sits in the list, so later changes to it are visible to every
        /// reader.
        /// </summary>
        private static CardRule AddCardRule(string ruleNumber, IdentifyBy identifyBy, DuplicateCheckMode mode, IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus, bool? differentCardsFound, CardValidationMessage message)
        {
            var rule = new CardRule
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
            // The shared list is written without its own lock. This is only reached from
            // InitializeIdentifierRules, which already holds _lock.
            IDENTIFIER_RULES.Add(rule);
            return rule;
        }

        /// <summary>
        /// Adds a row that carries a follow-up action, such as DefaultCardId or IgnoreCardId, to
        /// run on the helper that matched it. It delegates to the overload above and then replaces
        /// the null Action it set.
        /// </summary>
        private static CardRule AddCardRule(string ruleNumber, IdentifyBy identifyBy, DuplicateCheckMode mode, IdStatus nameStatus, IdStatus cardIdStatus, IdStatus recordIdStatus, bool? differentCardsFound, CardValidationMessage message, System.Action<CardValidationHelper> action)
        {
            var rule = AddCardRule(ruleNumber, identifyBy, mode, nameStatus, cardIdStatus, recordIdStatus, differentCardsFound, message);
            rule.Action = action;
            return rule;
        }

        /// <summary>
        /// Despite the override's name, it checks the value against the supplier purchase layout.
        /// On success the value is rewritten as the layout's numeric enum value in text. For a new
        /// card a blank value falls back to the company's default purchase layout, and for an
        /// existing card it becomes an empty string. An unrecognised value reports
        /// ImportSupplierPurchaseNotExists and returns false, with the value replaced by the same
        /// fallback.
        /// </summary>
        protected override bool ValidateSalesLayout(ref string value, ImportRuleArgs e)
        {
            //surpress validation error if the updated importence card didnot have the SalesType commpany setting which is introduced on March 2016
            IIntCompanySettings currentCompanySettings = (IIntCompanySettings)_companyFile.Application.CreateService<ICompanySettingsService>(_companyFile).GetSettings();
            // The company settings are read on every call, whether or not the value is blank. The
            // service result is cast to IIntCompanySettings to reach DefaultPurchaseLayout.
            var result = currentCompanySettings.DefaultPurchaseLayout.ToString();
            // An empty string is used for existing cards, so the default layout is only applied to
            // new cards.
            var actualValue = e.ExistingEntity != null ? string.Empty : result;
            if (string.IsNullOrEmpty(value))
            {
                value = actualValue;
                return true;
            }
            var layout = value.ToPurchaseLayout();
            // Unlike the payment method check, this failure does not set a severity, so e.Result
            // keeps whatever severity it already had.
            if (layout.HasValue == false)
            {
                e.Result.Code = ValidationCodes.ImportSupplierPurchaseNotExists;
                value = actualValue;
                return false;
            }
            value = ((int)layout.Value).ToString();
            return true;
        }

        /// <summary>
        /// The three lists hold the same two field names. They are passed to ClearNonEmptyFields
        /// according to the payment method outcome: not found, cash, or cheque or money order.
        /// </summary>
        static readonly string[] PAYMENTMETHOD_INVALID_IGNOREFIELDS = { "CardName", "CardNumber" };
        static readonly string[] PAYMENTMETHOD_CASHTYPE_IGNOREFIELDS = { "CardName", "CardNumber" };
        static readonly string[] PAYMENTMETHOD_CHEQUETYPE_IGNOREFIELDS = { "CardName", "CardNumber" };

        /// <summary>
        /// A blank value is accepted as is and returns true. Otherwise the value is matched exactly
        /// against payment method descriptions and replaced with the matching Id as text. An
        /// unmatched value is blanked and reported as a warning with ImportPaymentMethodNotExists,
        /// returning false. Fields are cleared only when there is no usable payment method left on
        /// the card.
        /// </summary>
        protected override bool ValidatePaymentMethod(ref string value, ImportRuleArgs e)
        {
            // For existing Card, the value is allowed to be empty if it had been set with the valid value.
            var card = e.ExistingEntity as ICustomer;
            // The existing entity is read as ICustomer. A card counts as already having a payment
            // method only when PaymentDetails is present and PaymentMethodId is greater than 0, so
            // an Id of 0 or less is treated as none.
            var hasValidPaymentMethod = card != null && card.PaymentDetails != null && card.PaymentDetails.PaymentMethodId > 0;

            if (!string.IsNullOrEmpty(value))
            {
                var serv = _companyFile.Application.CreateService<IPaymentMethodService>(_companyFile);
                var desc = value;
                // The match is exact and case-sensitive on Description. SingleOrDefault throws
                // InvalidOperationException if two payment methods share the description, and it
                // returns null when none match.
                var entity = serv.GetAllItems().SingleOrDefault(x => x.Description == desc);

                if (entity == null)
                {
                    value = "";
                    // An existing card that already has a payment method keeps its card fields,
                    // and the blanked value is what is passed back. Without a valid existing
                    // method, the fields are cleared as well.
                    if (!hasValidPaymentMethod)
                    {
                        ClearNonEmptyFields(PAYMENTMETHOD_INVALID_IGNOREFIELDS);
                    }

                    e.Result.Code = ValidationCodes.ImportPaymentMethodNotExists;
                    // The failure is downgraded to a warning, so the return value of false still
                    // reports the problem while the row is classed as a warning.
                    e.Result.Severity = Severity.Warning;
                    return false;
                }
                value = entity.Id.ToString();

                // Only cash and cheque or money order types clear fields. Any other payment type
                // keeps the fields as imported, with the Id already written into value.
                switch (entity.Type)
                {
                    case PaymentType.Cash:
                        ClearNonEmptyFields(PAYMENTMETHOD_CASHTYPE_IGNOREFIELDS);
                        break;
                    case PaymentType.ChequeOrMoneyOrder:
                        ClearNonEmptyFields(PAYMENTMETHOD_CHEQUETYPE_IGNOREFIELDS);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Wraps the single supplier id in a one-element array, because the card service call takes
        /// a collection of ids. A new service instance is created for each call.
        /// </summary>
        public void SetAllTransactionAsTaxablePaymentsReportingForSupplier(int id)
        {
            var service = _companyFile.Application.CreateService<IIntCardService>(_companyFile);
            service.SetAllTransactionAsTaxablePaymentsReporting(new int[] { id });
        }
    }
}
