/*
 * Configures the sales import for the professional sale layout. The constructor sets which
 * duplicate-handling modes and record-matching keys this import accepts. GetProperties narrows the
 * inherited column set using the shared and the professional prefixes. GetFormatter hands the base
 * import a professional formatter. The validation override adds per-field rules on top of the
 * inherited common-field rules.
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
    using VALNEVIK.Huxley.API.Entities.Lines;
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
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

    /// <summary>
    /// Professional sales history Service
    /// </summary>
    [RegisterProfiledType(typeof(ISalesProImportService), ProductCode.Standard, ComplianceRegion.Any)]
    public class SalesProImportService : SalesImportService, ISalesProImportService
    {
        #region Public Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesProImportService"/> class.
        /// </summary>
        public SalesProImportService(ICompanyFile cf)
            : base(cf)
        {
            // The flags are combined with bitwise OR, so raising an error, overwriting and
            // appending together form the accepted set of duplicate-check modes.
            this.AcceptableMode = DuplicateCheckMode.Error | DuplicateCheckMode.Overwrite | DuplicateCheckMode.Append;
            // Incoming records can be matched to existing sales either by UID or by number.
            this.AcceptableIdentifyBy = IdentifyBy.UID | IdentifyBy.Number;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an instance of the appropriate properties formatter
        /// </summary>
        /// <returns>
        /// The <see cref="SalesBaseFormatter"/>.
        /// </returns>
        protected override SalesBaseFormatter GetFormatter()
        {
            // Builds a new formatter on every call and passes it this service's company file and
            // cache.
            return new SalesProFormatter(this.CompanyFile, this.Cache);
        }

        /// <summary>
        /// Gets the properties for professional sales
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerable{T}"/>.
        /// </returns>
        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // Keeps only the inherited properties whose Attribute passes the StartsWith extension
            // given the shared "Sales_" prefix and the "ProfessionalSales_" prefix, so columns
            // from other sale layouts are left out.
            return base.GetProperties().Where(x => x.Attribute.StartsWith("Sales_", "ProfessionalSales_"));
        }

        /// <summary>
        /// Adds the validation rules for the common fields
        /// </summary>
        /// <typeparam name="T">The type of the imported entity</typeparam>
        /// <param name="importValidationManager">Validation manager the rules are added to</param>
        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> importValidationManager)
        {
            // The base call runs first so the inherited common-field rules stay registered, and
            // the rules below are added to the same manager after them.
            base.AddCommonFieldsValidations<T>(importValidationManager);

            // A bad account number is registered at Error severity, while the text fields that
            // follow it only raise warnings.
            importValidationManager.AddImportRule(ValidateAccount, Severity.Error, PROPERTY_ACCOUNT_NO);
            importValidationManager.AddImportRule(ValidationDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            importValidationManager.AddImportRule(ValidateComment, Severity.Warning, PROPERTY_COMMENT);
            importValidationManager.AddImportRule(ValidateJournalMemo, Severity.Warning, PROPERTY_JOURNAL_MEMO);
            importValidationManager.AddImportRule(ValidateShippingDate, Severity.Warning, PROPERTY_SHIPPING_DATE);
            // The detail date is the only other field in this list checked at Error severity.
            importValidationManager.AddImportRule(ValidateDetailDate, Severity.Error, PROPERTY_DETAIL_DATE);
            importValidationManager.AddImportRule(ValidationDeliveryStatus, Severity.Warning, PROPERTY_DELIVERY_STATUS);
        }

        #endregion
    }
}
