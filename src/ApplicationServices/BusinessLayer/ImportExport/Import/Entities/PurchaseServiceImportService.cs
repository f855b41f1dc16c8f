/*
 * Sets up import of service purchases. It keeps only the base properties whose Attribute passes a
 * StartsWith check against the "Purchases_" and "ServicePurchases_" prefixes, and it uses
 * PurchaseServiceFormatter. It registers the widest rule set of these import services: four
 * address lines, account, amount, comment, shipping date and method, delivery status, and a group
 * of freight amount and freight tax fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Internal.Commands;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    [RegisterProfiledType(typeof(IPurchaseServiceImportService))]
    public class PurchaseServiceImportService : PurchasesImportService, IPurchaseServiceImportService
    {
        public PurchaseServiceImportService(ICompanyFile cf)
            : base(cf)
        {
            // The duplicate handling and identification options are the same as in the misc and
            // professional import services.
            AcceptableMode = DuplicateCheckMode.SkipWithMessages | DuplicateCheckMode.Update;
            AcceptableIdentifyBy = IdentifyBy.Id | IdentifyBy.Code;
        }

        /// <summary>
        /// A new formatter is created for each read of the format.
        /// </summary>
        public override ImportExportRecordFormat RecordFormat => this.GetFormatter().RecordFormat;

        protected override PurchaseBaseFormatter GetFormatter()
        {
            return new PurchaseServiceFormatter(CompanyFile, Cache);
        }

        #region Fields Info and Validations

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            // ToList takes the base properties into a list before the prefix filter runs.
            var baseImportInfo = base.GetProperties().ToList();
            return baseImportInfo.Where(x => x.Attribute.StartsWith("Purchases_", "ServicePurchases_"));
        }

        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            base.AddCommonFieldsValidations(ImportValidationManager);
            // One address validator is registered separately for each of the four address-line
            // properties, and each is Optional.
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Optional, PROPERTY_ADDR_LINE1);
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Optional, PROPERTY_ADDR_LINE2);
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Optional, PROPERTY_ADDR_LINE3);
            ImportValidationManager.AddImportRule(ValidationAddress, Severity.Optional, PROPERTY_ADDR_LINE4);
            // Account and amount are required, as in the other purchase import services.
            ImportValidationManager.AddImportRule(ValidateAccount, Severity.Required, PROPERTY_ACCOUNT_NO);
            ImportValidationManager.AddImportRule(ValidateAmount, Severity.Required, PROPERTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateComment, Severity.Optional, PROPERTY_COMMENT);
            ImportValidationManager.AddImportRule(ValidateShippingDate, Severity.Optional, PROPERTY_SHIPPING_DATE);
            ImportValidationManager.AddImportRule(ValidateShippingMethod, Severity.Optional, PROPERTY_SHIP_VIA);
            ImportValidationManager.AddImportRule(ValidateDeliveryStatus, Severity.Optional, PROPERTY_DELIVERY_STATUS);            
            // Freight amount is Required here, and freight lines are not turned off as they are in
            // the professional formatter.
            ImportValidationManager.AddImportRule(ValidateFreightAmount, Severity.Required, PROPERTY_FREIGHT_AMOUNT); 
            // Only this rule passes the extra true argument to AddImportRule.
            ImportValidationManager.AddImportRule(ValidateFreightTax, Severity.Optional, PROPERTY_FREIGHT_TAX_CODE, true);

            // One tax-amount validator covers four separate freight tax fields, and all four are
            // Required.
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Required, PROPERTY_FREIGHT_TAX_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Required, PROPERTY_FREIGHT_NON_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Required, PROPERTY_FREIGHT_GST_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateTaxAmount, Severity.Required, PROPERTY_FREIGHT_IMPORT_DUTY_AMOUNT);            
        }
        #endregion
    }
}
