/*
 * Configures the sales import for the service sale layout, which carries address, shipping and
 * freight fields. The constructor sets the accepted duplicate-handling modes and matching keys to
 * the same values as the professional import. GetProperties narrows the inherited columns to the
 * shared and service-prefixed ones. GetFormatter supplies SalesServiceFormatter, which only
 * forwards its constructor arguments, so service rows are formatted by SalesBaseFormatter's own
 * behaviour. The validation override appends address, shipping and freight checks to the inherited
 * rules.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Information;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities.Enums;
    using VALNEVIK.Huxley.API.Entities.TimeBilling;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.Huxley.API.Services.Accounting.Checks;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
    using VALNEVIK.Huxley.API.Services.Core.Information;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Execution;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Extensions;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Formatters;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.IO;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.Services.API.Core;

    /// <summary>
    /// Service sales event Service
    /// </summary>
    [RegisterProfiledType(typeof(ISalesServiceImportService), ProductCode.Standard, ComplianceRegion.Any)]
    public class SalesServiceImportService : SalesImportService, ISalesServiceImportService
    {
        #region Public Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesServiceImportService"/> class.
        /// </summary>
        public SalesServiceImportService(ICompanyFile cf)
            : base(cf)
        {
            // The three duplicate-check modes are OR-combined into the set this import accepts.
            this.AcceptableMode = DuplicateCheckMode.Error | DuplicateCheckMode.Overwrite | DuplicateCheckMode.Append;
            // Existing sales can be matched either by UID or by number.
            this.AcceptableIdentifyBy = IdentifyBy.UID | IdentifyBy.Number;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the validation rules for the common fields
        /// </summary>
        /// <typeparam name="T">The type of the imported entity</typeparam>
        /// <param name="ImportValidationManager">Validation manager the rules are added to</param>
        protected override void AddCommonFieldsValidations<T>(
            ImportValidationManager<T> ImportValidationManager)
        {
            // Calling the base first keeps the inherited common-field rules, and every rule below
            // is added after them on the same manager.
            base.AddCommonFieldsValidations(ImportValidationManager);
            // The address and shipping-via fields are only checked at Warning level, so problems
            // in them do not reach Error severity.
            ImportValidationManager.AddImportRule(this.ValidationAddress, Severity.Warning, PROPERTY_ADDR_LINE1);
            ImportValidationManager.AddImportRule(this.ValidationShipment, Severity.Warning, PROPERTY_SHIPMENT_VIA);
            ImportValidationManager.AddImportRule(this.ValidationDeliveryStatus, Severity.Warning, PROPERTY_DELIVERY_STATUS);
            ImportValidationManager.AddImportRule(this.ValidationDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            // The account number is checked at Error severity, unlike the descriptive fields
            // around it.
            ImportValidationManager.AddImportRule(this.ValidateAccount, Severity.Error, PROPERTY_ACCOUNT_NO);
            ImportValidationManager.AddImportRule(this.ValidateComment, Severity.Warning, PROPERTY_COMMENT);
            ImportValidationManager.AddImportRule(this.ValidateJournalMemo, Severity.Warning, PROPERTY_JOURNAL_MEMO);
            ImportValidationManager.AddImportRule(this.ValidateShippingDate, Severity.Warning, PROPERTY_SHIPPING_DATE);
            // The freight amount is an Error-level check, while the freight tax code that follows
            // is only a warning.
            ImportValidationManager.AddImportRule(this.ValidateFreightAmount, Severity.Error, PROPERTY_FREIGHT_AMOUNT);
            // This is the only rule in this list registered with the extra true argument.
            ImportValidationManager.AddImportRule(this.ValidateFreightTaxCode, Severity.Warning, PROPERTY_FREIGHT_TAX_CODE, true);
            // The same ValidateTaxAmount delegate is registered four times, once each for the
            // freight tax, non-GST, GST and LCT amount columns, and every one of them is at Error
            // severity.
            ImportValidationManager.AddImportRule(this.ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(this.ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(this.ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_GST_AMOUNT);
            ImportValidationManager.AddImportRule(this.ValidateTaxAmount, Severity.Error, PROPERTY_FREIGHT_LCT_AMOUNT);
        }

        /// <summary>
        /// Gets the properties for service sales event
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Keeps only the inherited properties that pass the StartsWith extension given
            // "Sales_" and "ServiceSales_", which leaves out columns that belong to other sale
            // layouts.
            return base.GetProperties().Where(x => x.Attribute.StartsWith("Sales_", "ServiceSales_"));
        }

        /// <summary>
        /// Gets an instance of the appropriate properties formatter
        /// </summary>
        /// <returns>
        /// The <see cref="SalesBaseFormatter"/>.
        /// </returns>
        protected override SalesBaseFormatter GetFormatter()
        {
            // A new formatter is built on each call over this service's company file and cache.
            return new SalesServiceFormatter(this.CompanyFile, this.Cache);
        }

        #endregion
    }
}
