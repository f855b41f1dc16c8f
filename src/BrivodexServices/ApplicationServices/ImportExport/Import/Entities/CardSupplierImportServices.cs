/*
 * Imports supplier cards through the generic ImportService pipeline. AddImportRules creates a card
 * validation helper and registers per-column rules; those rules check, and may rewrite, column
 * values before the formatter copies them onto the card. OnAfterFetchRecord hands each fetched
 * record to the helper, which then finds the existing card or creates a new one. After an insert,
 * a card history item is created; after an update, Australian files may mark all of the supplier's
 * transactions as reportable taxable payments. Two small types carry the outcome of identifying a
 * card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.AuditHistory;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Localization;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Services.API.EntityServices;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
 {
	[RegisterProfiledType(typeof (ICardSupplierImportServices), default(ProductCode), default(ComplianceRegion))]
	public class CardSupplierImportServices : ImportService<ICard, ICardService>, ICardSupplierImportServices
	{
		/// <summary>
		/// Created only in AddImportRules; OnAfterFetchRecord, GetItem, GetNewItem and the
		/// taxable-payments marking all dereference it, so AddImportRules must run before any of
		/// them.
		/// </summary>
		private CardSupplierValidationHelper _helper;
		private const string PROPERTY_IS_VISIBLE = "IsVisible";
		private const string PROPERTY_COST_PER_HOUR = "CostPerHour";
		private const string PROPERTY_STATEMENT_TEXT = "Detail1";
		private const string PROPERTY_REMITTANCE_METHOD = "RemittanceMethod";
		private const string PROPERTY_REMITTANCE_ADDRESS = "RemittanceAddress";
		private const string PROPERTY_REPORT_TAXABLE_PAYMENTS = "ReportTaxablePayments";
		private const string PROPERTY_MEMO = "Memo";
		/// <summary>
		/// Same column as PROPERTY_STATEMENT_TEXT; the Australian and New Zealand branches of
		/// AddImportRules each register rules on it, and only one branch runs for a given file.
		/// </summary>
		private const string PROPERTY_PARTICULARS = "Detail1";
		private const string PROPERTY_CODE = "Detail2";
		private const string PROPERTY_REFERENCE = "Detail3";
		private IAuditHistoryNotifier _auditHistoryNotifier;

		/// <summary>
		/// Initializes a new instance of the <see cref="CardSupplierImportServices"/> class.
		/// </summary>
		/// <param name="cf">The CompanyFile instance.</param>
		public CardSupplierImportServices(ICompanyFile cf) : base(cf)
		{
			AcceptableMode = DuplicateCheckMode.Fail | DuplicateCheckMode.Warning | DuplicateCheckMode.Ignore;
			AcceptableIdentifyBy = IdentifyBy.UID | IdentifyBy.Number | IdentifyBy.Name;
		}

		/// <summary>
		/// The notifier held when CreateTService runs is the one passed to the card service, so it
		/// must be injected before then to reach that service.
		/// </summary>
		public void InjectAuditHistoryNotifier(IAuditHistoryNotifier auditHistoryNotifier)
		{
			_auditHistoryNotifier = auditHistoryNotifier;
		}

		#region Overrides

		/// <summary>
		/// The answer for each identify-by choice comes from CardValidationHelper, not from the
		/// AcceptableMode flags set in the constructor.
		/// </summary>
		public override DuplicateCheckMode GetAcceptableMode(IdentifyBy identifyBy)
		{
			return CardValidationHelper.GetAcceptableMode(identifyBy);
		}

		protected override ICardService CreateTService()
		{
			return CompanyFile.Application.CreateService<ISAPICardService>(CompanyFile, _auditHistoryNotifier);
		}

		protected override void OnAfterFetchRecord()
		{
			// Passes the current identify-by choice, mode, mappings, records and results so
			// GetItem and GetNewItem work on the record just fetched.
			_helper.InitHelper(IdentifyBy, Mode, Mappings, Records, ValidationResults);
		}

		protected override ICard GetItem(ImportSettings settings)
		{
			return _helper.GetItem();
		}

		protected override void InsertItem(ICard entity, out IEnumerable<IValidationResult> validationResults, bool suppressChanges)
		{
			base.InsertItem(entity, out validationResults, suppressChanges);

			// A non-null InsertedEntity shows the base insert succeeded; the history item is
			// created only then, keyed by the new card's id.
			if (InsertedEntity != null)
			{
				// Create a Card History if inserting the card was successful
				CompanyFile.Application.CreateService<ICardBalanceAndHistoryService>(CompanyFile).CreateItem(InsertedEntity.Id);
			}
		}

		protected override void UpdateItem(ICard entity, WarningsConfirmationDelegate warningCallback, bool suppressChanges)
		{
			base.UpdateItem(entity, warningCallback, suppressChanges);

			// If this is an AU company file and the card is an update we need to mark all card transactions as
			// reportable taxable payments for the card if the 'MARK_ALL_SUPPLIER_TRANSACTIONS_AS_REPORTABLE'
			// flag is 'true'.

			MarkTransactionsAsReportableTaxablePayments(entity.Id);
		}

		/// <summary>
		/// Marks nothing unless every check passes: the region is Australia, the product code is
		/// Office, OfficeLegacy or Accounting, no validation result carries
		/// ReportTaxablePaymentsInvalid, the column value is non-empty, and the parsed value asks
		/// to mark all supplier transactions. For example, a New Zealand file returns at the first
		/// check.
		/// </summary>
		private void MarkTransactionsAsReportableTaxablePayments(int id)
		{
			// Should only run for AU companies
			if (CompanyFile.ProductProfile.ComplianceRegion != ComplianceRegion.Australia ||
				(CompanyFile.ProductProfile.ProductCode != ProductCode.Office &&
				CompanyFile.ProductProfile.ProductCode != ProductCode.OfficeLegacy &&
				CompanyFile.ProductProfile.ProductCode != ProductCode.Accounting))
			{
				return;
			}

			// Skip this step if we haven't obtained a valid result for the ReportTaxablePayments property - may fail due to duplicates
			if (ValidationResults.Any(result => result.Code == ValidationCodes.ReportTaxablePaymentsInvalid))
			{
				return;
			}

			// Skip this step if there are no any valid value
			string updateLastRecordValue = GetRecordValue(PROPERTY_REPORT_TAXABLE_PAYMENTS, null);
			if (string.IsNullOrEmpty(updateLastRecordValue)) { return; }

			var reportTaxableSettings = CardSupplierImportReportTaxablePaymentsParser.Parse(updateLastRecordValue);
			if (!reportTaxableSettings.MarkAllSupplierTransactionsAsReportable) { return; }

			_helper.SetAllTransactionAsTaxablePaymentsReportingForSupplier(id);
		}

		/// <summary> Gets a new instance of <see cref="ICard"/>.</summary>
		/// <returns>An instance of <see cref="ICard"/>.</returns>
		protected override ICard GetNewItem()
		{
			// The helper may return null; OnItemCreated runs only for a real card, and null is
			// passed back to the caller as is.
			ICard entity = _helper.GetNewItem();

			if (entity != null)
			{
				OnItemCreated(entity);
			}

			return entity;
		}

		protected override IEntityFormatter<ICard> GetFormatter()
		{
			return new CardSupplierFormatter(CompanyFile, Cache);
		}

		public override IEnumerable<IImportExportPropertyInfo> GetProperties()
		{
			// Keeps only properties whose attribute passes the prefix test against "Card_" and
			// "SupplierCard_".
			return base.GetProperties().Where(x => x.Attribute.StartsWith(new[] { "Card_", "SupplierCard_" }));
		}

		protected override IEnumerable<string> GetRequiredProperties(IdentifyBy identifyBy)
		{
			return CardValidationHelper.GetRequiredProperties(identifyBy);
		}

		protected override ICard SetEntity(ICard entity)
		{
			// The formatter copies the mapped record values onto the card according to mode and
			// identify-by; the returned card is the one the base class goes on to save.
			return Formatter.SetEntity(entity, Records, Mappings, Mode, IdentifyBy);
		}

		protected override bool SuppressValidationWarning(IValidationResult validationResult)
		{

			// Only the not-writable result on IsVisible is suppressed; every other result returns
			// false and is kept.
			if (validationResult.PropertyName == PROPERTY_IS_VISIBLE && validationResult.Code == ValidationCodes.PropertyNotWritable)
			{
				return true;
			}

			return false;
		}


		#endregion

		#region Import rules

		protected override void AddImportRules()
		{
			// The helper's card rules are set up before the column rules below, and the helper
			// stays in the field for the record-level members.
			_helper = new CardSupplierValidationHelper(CompanyFile, ImportValidationManager, Cache);
			_helper.InitializeCardRules();

			// Add at least one rule to each property to make sure every column has validation, no matter what options the user chooses
			ImportValidationManager.AddImportRule(ValidationCostPerHour, Severity.Error, PROPERTY_COST_PER_HOUR);
			// Registered ahead of the address rule; each of the two rules can blank the other's
			// column through SetRecordValue when its own value is rejected.
			ImportValidationManager.AddImportRule(ValidationRemittanceMethod, Severity.Error, PROPERTY_REMITTANCE_METHOD);
			ImportValidationManager.AddImportRule(ValidationRemittanceAddress, Severity.Error, PROPERTY_REMITTANCE_ADDRESS);

			// AU and NZ specific rule

			if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.Australia)
			{
				ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Error, PROPERTY_STATEMENT_TEXT, ValidationCodes.StatementTextTooLong);
				ImportValidationManager.AddImportRule(CommonImportRules.StringMaxLength, Severity.Error, PROPERTY_MEMO, ValidationCodes.NotesTextTooLong);
				// The ReportTaxablePaymentsInvalid code set by this rule is what later makes the
				// transaction marking after an update skip.
				ImportValidationManager.AddImportRule(CheckReportableTaxablePayments, Severity.Error, PROPERTY_REPORT_TAXABLE_PAYMENTS, ValidationCodes.ReportTaxablePaymentsInvalid);
			}

			if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand)
			{
				// Validate max length of details fields
				ImportValidationManager.AddImportRule(ValidateSupplierParticularNZ, Severity.Error, PROPERTY_PARTICULARS);
				ImportValidationManager.AddImportRule(ValidateSupplierCodeNZ, Severity.Error, PROPERTY_CODE);
				ImportValidationManager.AddImportRule(ValidateSupplierReferenceNZ, Severity.Error, PROPERTY_REFERENCE);
			}
		}

		/// <summary>
		/// A null or empty value passes; longer than 12 characters is cut to its first 12 and fails
		/// with SupplierParticularTooLong, so a 15-character value keeps 12.
		/// </summary>
		private bool ValidateSupplierParticularNZ(ref string value, ImportRuleArgs e)
		{
			const int MaxDetailsStringLength = 12;
			if (!string.IsNullOrEmpty(value) && value.Length > MaxDetailsStringLength)
			{
				value = value.Remove(MaxDetailsStringLength);
				e.Result.Code = ValidationCodes.SupplierParticularTooLong;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same 12-character truncation as the particulars rule, failing with SupplierCodeTooLong.
		/// </summary>
		private bool ValidateSupplierCodeNZ(ref string value, ImportRuleArgs e)
		{
			const int MaxDetailsStringLength = 12;
			if (!string.IsNullOrEmpty(value) && value.Length > MaxDetailsStringLength)
			{
				value = value.Remove(MaxDetailsStringLength);
				e.Result.Code = ValidationCodes.SupplierCodeTooLong;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same 12-character truncation, failing with SupplierReferenceTooLong.
		/// </summary>
		private bool ValidateSupplierReferenceNZ(ref string value, ImportRuleArgs e)
		{
			const int MaxDetailsStringLength = 12;
			if (!string.IsNullOrEmpty(value) && value.Length > MaxDetailsStringLength)
			{
				value = value.Remove(MaxDetailsStringLength);
				e.Result.Code = ValidationCodes.SupplierReferenceTooLong;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Short-circuiting means double.Parse runs only on values IsDouble accepted. "-5" or "abc"
		/// is blanked so the default applies, and the rule fails with InvalidCostPerHour; "12.5"
		/// passes unchanged.
		/// </summary>
		private bool ValidationCostPerHour(ref string value, ImportRuleArgs e)
		{
			// empty value will be set to default
			if (string.IsNullOrEmpty(value)) { return true; }

			// if not double, set value empty which results default.
			if (!CommonImportRules.IsDouble(ref value, e) || double.Parse(value) < 0)
			{
				value = "";
				e.Result.Code = ValidationCodes.InvalidCostPerHour;
				return false;
			}

			return true;
		}

		private bool ValidationRemittanceMethod(ref string value, ImportRuleArgs e)
		{
			// Accepts empty or exactly "P", "E", "B" or "A", compared case-sensitively; "X" or "p"
			// becomes "P", the address column is blanked, and the rule fails.
			if (!string.IsNullOrEmpty(value) && value != "P" && value != "E" && value != "B" && value != "A")
			{
				// if invalid RemittanceMethod, set default "P"
				value = "P";
				// delete RemittanceAddress
				SetRecordValue(PROPERTY_REMITTANCE_ADDRESS, "");

				e.Result.Code = ValidationCodes.InvalidRemittanceMethod;
				return false;
			}

			return true;
		}

		private bool ValidationRemittanceAddress(ref string value, ImportRuleArgs e)
		{
			// RemittanceAddress field has dependency between RemittanceMethod field.
			// RemittanceMethod field will be verified before RemittanceAddress field validation

			// empty value will be set to default
			if (string.IsNullOrEmpty(value)) { return e.Result.Code == ValidationCodes.NoError; }

			// String Length Check
			int length = e.Rule.Parameters.GetFirstValueByName("Length", 0);
			// A missing Length parameter defaults to 0, which turns truncation off. With Length 5,
			// "abcdefgh" becomes "abcde" and is marked InvalidValue, yet the pattern check still
			// runs on the shortened text.
			if (length > 0 && value.Length > length)
			{
				value = value.Remove(length);
				e.Result.Code = ValidationCodes.InvalidValue;
			}

			// Valid Remittance Address Pattern Check
			string pattern = e.Rule.Parameters.GetFirstValueByName("Pattern", "");
			// A missing Pattern parameter defaults to "", which matches any string. A mismatch
			// blanks both the address and the method column and adds a Warning result.
			if (!Regex.IsMatch(value, pattern))
			{
				// delete RemittanceAddress
				value = "";
				// delete RemittanceMethod
				SetRecordValue(PROPERTY_REMITTANCE_METHOD, "");
				e.Results.Add(new ValidationResult(
					ValidationCodes.RemittanceAddressPatternMismatch,
					Severity.Warning));
			}

			// Fails if any entry in e.Results has a code other than NoError, so the added pattern
			// warning alone makes the rule return false.
			return !e.Results.Any(x => x.Code != ValidationCodes.NoError);
		}

		public bool CheckReportableTaxablePayments(ref string value, ImportRuleArgs e)
		{
			// The parser's IsValid is both the return value and the trigger for the error code, so
			// the two never disagree.
			CardSupplierImportReportTaxablePaymentsParser parser = CardSupplierImportReportTaxablePaymentsParser.Parse(value);

			if (!parser.IsValid)
			{
				e.Result.Code = ValidationCodes.ReportTaxablePaymentsInvalid;
			}

			return parser.IsValid;
		}

		#endregion
	}

	/// <summary>
	/// Pairs a severity and code with the GetCard lookup used. ToString gives "Severity: Code (Card
	/// = GetCardBy)" for logging or display.
	/// </summary>
	internal struct CardValidationMessage
	{
		public Severity Severity { get; set; }
		public ValidationCodes Code { get; set; }
		public GetCard GetCardBy { get; set; }

		public override string ToString()
		{
			return string.Format(@"{0}: {1} (Card = {2})", Severity, Code, GetCardBy);
		}
	}

	/// <summary>
	/// The id constructor leaves ExistingCard null, and the card constructor sets CardId to -1, so
	/// one of the two always marks which form was built. Success depends only on the message code
	/// being NoError, and Rule can be set after construction.
	/// </summary>
	internal class CardIdentifierValidationResult
	{
		public CardIdentifierValidationResult(CardValidationMessage msg, int cardId)
		{
			Message = msg;
			CardId = cardId;
			ExistingCard = null;
		}

		public CardIdentifierValidationResult(CardValidationMessage msg, ICard card)
		{
			Message = msg;
			CardId = -1;
			ExistingCard = card;
		}

		public CardValidationMessage Message { get; private set; }

		public ICard ExistingCard { get; private set; }

		public int CardId { get; private set; }

		public string Rule { get; set; }

		public bool Success { get { return Message.Code == ValidationCodes.NoError; } }
	}
}
