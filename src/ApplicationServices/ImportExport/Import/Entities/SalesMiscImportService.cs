/*
 * Imports sales made of miscellaneous lines. It keeps properties that start with Sales_ or
 * MiscSales_ and builds records with SalesMiscFormatter. On top of the base sales validation, it
 * adds rules for account, description, journal memo and salesperson.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Formatters;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof(ISalesMiscImportService))]
    public class SalesMiscImportService : SalesImportService, ISalesMiscImportService
    {
        public SalesMiscImportService(ICompanyFile cf) : base(cf)
        {
            // As in the item import, only ImportMode duplicate checking is accepted, and a sale
            // can be matched by invoice, back order or order number.
            AcceptableMode = DuplicateCheckMode.ImportMode;
            AcceptableIdentifyBy = IdentifyBy.InvoiceNumber | IdentifyBy.BackOrderNumber | IdentifyBy.OrderNumber;
        }

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            return base.GetProperties().Where(x => x.Attribute.StartsWith(new[] {"Sales_", "MiscSales_"}));
        }

        /// <summary>
        /// Each call creates a new formatter bound to this company file and the service's cache.
        /// </summary>
        protected override SalesBaseFormatter GetFormatter()
        {
            return new SalesMiscFormatter(CompanyFile, Cache);
        }

        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            base.AddCommonFieldsValidations(ImportValidationManager);

            // An invalid account number is an error; description, journal memo and salesperson
            // last name only raise warnings.
            ImportValidationManager.AddImportRule(ValidateAccount, Severity.Error, PROPERTY_ACCOUNT_NO);
            ImportValidationManager.AddImportRule(ValidationDescription, Severity.Warning, PROPERTY_DESCRIPTION);
            ImportValidationManager.AddImportRule(ValidateJournalMemo, Severity.Warning, PROPERTY_JOURNAL_MEMO);
            ImportValidationManager.AddImportRule(ValidateSalesMan, Severity.Warning, PROPERTY_SALES_PERSON_LAST_NAME);
        }
    }
}
