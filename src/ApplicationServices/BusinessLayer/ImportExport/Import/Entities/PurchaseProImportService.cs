/*
 * Sets up import of professional purchases. It keeps only the base properties whose Attribute
 * passes a StartsWith check against the "Purchases_" and "ProfessionalPurchases_" prefixes, and it
 * uses PurchaseProFormatter, which gives each line its own date. Besides the base validations it
 * requires account and amount and adds optional checks for comment, shipping date, delivery status
 * and detail date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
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
    [RegisterProfiledType(typeof (IPurchaseProImportService))]
    public class PurchaseProImportService : PurchasesImportService, IPurchaseProImportService
    {
    /// <summary>
    /// This column name must match the "DetailDate" string that PurchaseProFormatter reads from the
    /// buffer, or the validated value and the imported one will not be the same.
    /// </summary>
    private const string PROPERTY_DETAILDATE = "DetailDate"; 

        public PurchaseProImportService(ICompanyFile cf)
            : base(cf)
        {
            AcceptableMode = DuplicateCheckMode.SkipWithMessages | DuplicateCheckMode.Update;
            AcceptableIdentifyBy = IdentifyBy.Id | IdentifyBy.Code;
        }

        public override ImportExportRecordFormat RecordFormat => this.GetFormatter().RecordFormat;

        protected override PurchaseBaseFormatter GetFormatter()
        {
            return new PurchaseProFormatter(CompanyFile, Cache);
        }

        #region Fields Info and Validations

        public override IEnumerable<IImportExportPropertyInfo> GetProperties()
        {
            return base.GetProperties().Where(x => x.Attribute.StartsWith("Purchases_", "ProfessionalPurchases_"));
        }

        /// <summary>
        /// Only account and amount are Required. The other four rules are Optional.
        /// </summary>
        protected override void AddCommonFieldsValidations<T>(ImportValidationManager<T> ImportValidationManager)
        {
            base.AddCommonFieldsValidations(ImportValidationManager);
            ImportValidationManager.AddImportRule(ValidateAccount, Severity.Required, PROPERTY_ACCOUNT_NO);
            ImportValidationManager.AddImportRule(ValidateAmount, Severity.Required, PROPERTY_AMOUNT);
            ImportValidationManager.AddImportRule(ValidateComment, Severity.Optional, PROPERTY_COMMENT);
            ImportValidationManager.AddImportRule(ValidateShippingDate, Severity.Optional, PROPERTY_SHIPPING_DATE);
            ImportValidationManager.AddImportRule(ValidateDeliveryStatus, Severity.Optional, PROPERTY_DELIVERY_STATUS);
            ImportValidationManager.AddImportRule(ValidateDetailDate, Severity.Optional, PROPERTY_DETAILDATE);
        }
        
        /// <summary>
        /// An empty or null value passes without a check. A value that ToDateTime cannot turn into
        /// a date is cleared through the ref parameter, tagged with InvalidDateFormatIE, and
        /// reported as failed.
        /// </summary>
        private bool ValidateDetailDate(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var date = value.ToDateTime();
                if (!date.HasValue)
                {
                    // The value is cleared so that the bad text is not passed on as a date.
                    value = "";
                    e.Result.Code = ValidationCodes.InvalidDateFormatIE;                    
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
