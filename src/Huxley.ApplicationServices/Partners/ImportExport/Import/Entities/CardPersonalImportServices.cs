/*
 * Imports personal cards, leaving most of the work to a CardPersonalValidationHelper that
 * AddImportRules creates. The helper registers the card rules, receives the import state after
 * each record fetch, and finds the existing card or builds a new one. SetEntity then hands the
 * records and mappings to CardPersonalFormatter, which copies the first record's mapped columns
 * onto the card and marks it as an individual when Name2 has text. Offered properties are limited
 * to Card_ and PersonalCard_ attributes, one IsVisible warning is suppressed, and acceptable modes
 * and required columns come from CardValidationHelper.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// ICardPersonalImportServices service implementation class.
	/// </summary>
	[RegisterProfiledType(typeof(ICardPersonalImportServices), ProductCode.Standard, ComplianceRegion.Global)]
	public class CardPersonalImportServices : ImportService<ICard, ICardService>, ICardPersonalImportServices
	{
		/// <summary>
		/// These are the last-name and first-name properties. The personal formatter marks a card
		/// as an individual when Name2 holds non-blank text and stores the name in Name; otherwise
		/// it stores the name in CompanyName.
		/// </summary>
		private const string PROPERTY_LAST_NAME = "Name";
		private const string PROPERTY_FIRST_NAME = "Name2";
		/// <summary>
		/// CardId is one of the two ways, with Name, that the constructor lets a card be
		/// identified.
		/// </summary>
		private const string PROPERTY_CARD_IDENTIFIER = "CardId";
		private const string PROPERTY_IS_VISIBLE = "IsVisible";
		private const string PROPERTY_CURRENCY_ID = "AssignedCurrencyId";
		private const string PROPERTY_CARD_IMAGE = "CardImage";
		private const string PROPERTY_NOTES = "Notes";
		private const string PROPERTY_RECORD_ID = "RecordId";

		/// <summary>
		/// Composite format patterns: filling {0} with the address number 1 to 5 and {1} with the
		/// line or phone number rebuilds the names below; for example, Address{0}Phone0{1} with 2
		/// and 3 gives Address2Phone03.
		/// </summary>
		private const string PROPERTYFORMAT_ADDRESS_LINE = "Address{0}Line{1}";
		private const string PROPERTYFORMAT_ADDRESS_CITY = "Address{0}City";
		private const string PROPERTYFORMAT_ADDRESS_STATE = "Address{0}State";
		private const string PROPERTYFORMAT_ADDRESS_POSTCODE = "Address{0}Postcode";
		private const string PROPERTYFORMAT_ADDRESS_COUNTRY = "Address{0}Country";
		private const string PROPERTYFORMAT_ADDRESS_PHONE = "Address{0}Phone0{1}";
		private const string PROPERTYFORMAT_ADDRESS_FAX = "Address{0}Fax";
		private const string PROPERTYFORMAT_ADDRESS_EMAIL = "Address{0}Email";
		private const string PROPERTYFORMAT_ADDRESS_WEB = "Address{0}WebAddress";
		private const string PROPERTYFORMAT_ADDRESS_SALUTATION = "Address{0}Salutation";

		/// <summary>
		/// Fifteen names per address, for addresses 1 to 5: four lines, city, state, postcode,
		/// country, three phones, fax, email, web address and salutation.
		/// </summary>
		private const string PROPERTY_ADDR1_LINE1 = "Address1Line1";
		private const string PROPERTY_ADDR1_LINE2 = "Address1Line2";
		private const string PROPERTY_ADDR1_LINE3 = "Address1Line3";
		private const string PROPERTY_ADDR1_LINE4 = "Address1Line4";
		private const string PROPERTY_ADDR1_CITY = "Address1City";
		private const string PROPERTY_ADDR1_STATE = "Address1State";
		private const string PROPERTY_ADDR1_POSTCODE = "Address1Postcode";
		private const string PROPERTY_ADDR1_COUNTRY = "Address1Country";
		private const string PROPERTY_ADDR1_PHONE01 = "Address1Phone01";
		private const string PROPERTY_ADDR1_PHONE02 = "Address1Phone02";
		private const string PROPERTY_ADDR1_PHONE03 = "Address1Phone03";
		private const string PROPERTY_ADDR1_FAX = "Address1Fax";
		private const string PROPERTY_ADDR1_EMAIL = "Address1Email";
		private const string PROPERTY_ADDR1_WEB = "Address1WebAddress";
		private const string PROPERTY_ADDR1_SALUTATION = "Address1Salutation";

		private const string PROPERTY_ADDR2_LINE1 = "Address2Line1";
		private const string PROPERTY_ADDR2_LINE2 = "Address2Line2";
		private const string PROPERTY_ADDR2_LINE3 = "Address2Line3";
		private const string PROPERTY_ADDR2_LINE4 = "Address2Line4";
		private const string PROPERTY_ADDR2_CITY = "Address2City";
		private const string PROPERTY_ADDR2_STATE = "Address2State";
		private const string PROPERTY_ADDR2_POSTCODE = "Address2Postcode";
		private const string PROPERTY_ADDR2_COUNTRY = "Address2Country";
		private const string PROPERTY_ADDR2_PHONE01 = "Address2Phone01";
		private const string PROPERTY_ADDR2_PHONE02 = "Address2Phone02";
		private const string PROPERTY_ADDR2_PHONE03 = "Address2Phone03";
		private const string PROPERTY_ADDR2_FAX = "Address2Fax";
		private const string PROPERTY_ADDR2_EMAIL = "Address2Email";
		private const string PROPERTY_ADDR2_WEB = "Address2WebAddress";
		private const string PROPERTY_ADDR2_SALUTATION = "Address2Salutation";

		private const string PROPERTY_ADDR3_LINE1 = "Address3Line1";
		private const string PROPERTY_ADDR3_LINE2 = "Address3Line2";
		private const string PROPERTY_ADDR3_LINE3 = "Address3Line3";
		private const string PROPERTY_ADDR3_LINE4 = "Address3Line4";
		private const string PROPERTY_ADDR3_CITY = "Address3City";
		private const string PROPERTY_ADDR3_STATE = "Address3State";
		private const string PROPERTY_ADDR3_POSTCODE = "Address3Postcode";
		private const string PROPERTY_ADDR3_COUNTRY = "Address3Country";
		private const string PROPERTY_ADDR3_PHONE01 = "Address3Phone01";
		private const string PROPERTY_ADDR3_PHONE02 = "Address3Phone02";
		private const string PROPERTY_ADDR3_PHONE03 = "Address3Phone03";
		private const string PROPERTY_ADDR3_FAX = "Address3Fax";
		private const string PROPERTY_ADDR3_EMAIL = "Address3Email";
		private const string PROPERTY_ADDR3_WEB = "Address3WebAddress";
		private const string PROPERTY_ADDR3_SALUTATION = "Address3Salutation";
		private const string PROPERTY_ADDR4_LINE1 = "Address4Line1";
		private const string PROPERTY_ADDR4_LINE2 = "Address4Line2";
		private const string PROPERTY_ADDR4_LINE3 = "Address4Line3";
		private const string PROPERTY_ADDR4_LINE4 = "Address4Line4";
		private const string PROPERTY_ADDR4_CITY = "Address4City";
		private const string PROPERTY_ADDR4_STATE = "Address4State";
		private const string PROPERTY_ADDR4_POSTCODE = "Address4Postcode";
		private const string PROPERTY_ADDR4_COUNTRY = "Address4Country";
		private const string PROPERTY_ADDR4_PHONE01 = "Address4Phone01";
		private const string PROPERTY_ADDR4_PHONE02 = "Address4Phone02";
		private const string PROPERTY_ADDR4_PHONE03 = "Address4Phone03";
		private const string PROPERTY_ADDR4_FAX = "Address4Fax";
		private const string PROPERTY_ADDR4_EMAIL = "Address4Email";
		private const string PROPERTY_ADDR4_WEB = "Address4WebAddress";
		private const string PROPERTY_ADDR4_SALUTATION = "Address4Salutation";
		private const string PROPERTY_ADDR5_LINE1 = "Address5Line1";
		private const string PROPERTY_ADDR5_LINE2 = "Address5Line2";
		private const string PROPERTY_ADDR5_LINE3 = "Address5Line3";
		private const string PROPERTY_ADDR5_LINE4 = "Address5Line4";
		private const string PROPERTY_ADDR5_CITY = "Address5City";
		private const string PROPERTY_ADDR5_STATE = "Address5State";
		private const string PROPERTY_ADDR5_POSTCODE = "Address5Postcode";
		private const string PROPERTY_ADDR5_COUNTRY = "Address5Country";
		private const string PROPERTY_ADDR5_PHONE01 = "Address5Phone01";
		private const string PROPERTY_ADDR5_PHONE02 = "Address5Phone02";
		private const string PROPERTY_ADDR5_PHONE03 = "Address5Phone03";
		private const string PROPERTY_ADDR5_FAX = "Address5Fax";
		private const string PROPERTY_ADDR5_EMAIL = "Address5Email";
		private const string PROPERTY_ADDR5_WEB = "Address5WebAddress";
		private const string PROPERTY_ADDR5_SALUTATION = "Address5Salutation";

		/// <summary>
		/// Tags, plus three custom lists and three custom fields numbered 1 to 3.
		/// </summary>
		private const string PROPERTY_TAGS = "Tags";
		private const string PROPERTY_CUSTOM_LIST1 = "CustomList1";
		private const string PROPERTY_CUSTOM_LIST2 = "CustomList2";
		private const string PROPERTY_CUSTOM_LIST3 = "CustomList3";
		private const string PROPERTY_CUSTOM_FIELD1 = "CustomField1";
		private const string PROPERTY_CUSTOM_FIELD2 = "CustomField2";
		private const string PROPERTY_CUSTOM_FIELD3 = "CustomField3";

		private const int MAXLENGTH_CARDID = 15;
		private const int MAXLENGTH_INDIVIDUALNAME = 30;
		private const int MAXLENGTH_COMPANYNAME = 50;
		private const int MAXLENGTH_ADDRESSLINE = 255;

		private const int StatusMaxLength = 1;

		/// <summary>
		/// A one-character default status, within the StatusMaxLength of 1.
		/// </summary>
		private const string DEFAULT_CARDSTATUS = "N";

		/// <summary>
		/// Null until AddImportRules runs; OnAfterFetchRecord, GetItem and GetNewItem all
		/// dereference it, so they need that method to have run first.
		/// </summary>
		private CardPersonalValidationHelper _helper;

		/// <summary>
		/// Initializes a new instance of the <see cref="CardPersonalImportServices"/> class.
		/// </summary>
		public CardPersonalImportServices(ICompanyFile cf)
			: base(cf)
		{
			// Accepts update-or-add, add-only and flexible duplicate handling, with cards
			// identified by card ID or by name; GetAcceptableMode answers for one identify-by
			// choice through CardValidationHelper.
			this.AcceptableMode = DuplicateCheckMode.UpdateMatchOrAdd | DuplicateCheckMode.AddOnly | DuplicateCheckMode.Flexible;
			this.AcceptableIdentifyBy = IdentifyBy.CardId | IdentifyBy.Name;
		}

		protected override void OnAfterFetchRecord()
		{
			// Copies the current identify-by setting, mode, mappings, records and validation
			// results into the helper after every fetch.
			_helper.InitHelper(IdentifyBy, Mode, Mappings, Records, ValidationResults);
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <returns></returns>
		protected override ICard GetItem(ImportSettings settings)
		{
			// The existing-card lookup is left entirely to the helper, working from the state
			// passed in OnAfterFetchRecord; the settings argument is not read here.
			return _helper.GetItem();
		}

		/// <summary>
		/// Gets a new item.
		/// </summary>
		/// <returns></returns>
		protected override ICard GetNewItem()
		{
			// When the helper yields no card, null goes back without OnItemCreated being raised.
			ICard card = _helper.GetNewItem();
			if (card != null)
			{
				OnItemCreated(card);
			}

			return card;
		}


		/// <summary>
		/// Gets the acceptable mode for the specified identify by.
		/// </summary>
		/// <param name="identifyBy">The identify by.</param>
		/// <returns></returns>
		public override DuplicateCheckMode GetAcceptableMode(IdentifyBy identifyBy)
		{
			// Uses CardValidationHelper, as the customer card import does, so both answer alike
			// for a given identify-by.
			return CardValidationHelper.GetAcceptableMode(identifyBy);
		}

		public override IEnumerable<IImportExportPropertyInfo> GetProperties()
		{
			// Keeps only properties whose Attribute starts with Card_ or PersonalCard_, so
			// CustomerCard_ attributes are not offered.
			return base.GetProperties().Where(x =>
					x.Attribute.StartsWith(new string[] { "Card_",
							"PersonalCard_" }));
		}

		protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
		{
			// Required columns depend on identify-by and come from CardValidationHelper, which the
			// customer import also uses.
			return CardValidationHelper.GetRequiredProperties(identifyBy);
		}

		protected override IEntityFormatter<ICard> GetFormatter()
		{
			// Personal cards use CardPersonalFormatter, built with the company file and this
			// import's data cache.
			return new CardPersonalFormatter(this.CompanyFile, this.Cache);
		}

		protected override ICard SetEntity(ICard entity)
		{
			// Passes every fetched record, but CardPersonalFormatter reads only the first. Each
			// mapping's column value goes to CardFormatterHelper, falling back to SetProperty when
			// the helper does not take it.
			return this.Formatter.SetEntity(entity, this.Records, this.Mappings, this.Mode, this.IdentifyBy);
		}

		protected override bool SuppressValidationWarning(IValidationResult validationResult)
		{
			// Only an IsVisible result with this specific code returns true; every other result
			// returns false.
			if (validationResult.PropertyName == PROPERTY_IS_VISIBLE && validationResult.Code == ValidationCodes.InvalidColumn_CardIsvisible_Set_Requires_CompanyFile_V1)
				return true;

			return false;
		}

		protected override void AddImportRules()
		{
			// No rules beyond the helper's card rules are added, and this helper is built without
			// the data cache.
			_helper = new CardPersonalValidationHelper(CompanyFile, ImportValidationManager);
			_helper.InitializeCardRules();
		}
	}
}
