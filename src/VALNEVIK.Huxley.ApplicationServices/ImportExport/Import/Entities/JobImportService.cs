/*
 * Imports job records: it finds an existing job by its number, runs per-column rules that may
 * rewrite the raw cell text, runs business rules that correct the built job, and fills the entity
 * through a formatter. Raw-value rules take the cell text by reference and may replace it before
 * it is used, for example turning a customer name into a card id or padding a percentage. Entity
 * rules inspect the mapped job and reset fields that a header job may not hold, such as a linked
 * customer, an inactive flag or reimbursement tracking. Each rule here that changes something
 * returns false and sets a validation code, and every rule except the job-number check is
 * registered as a warning.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.API.Services.TimeBilling;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Properties;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.ValidationFramework;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Registers this service as the IJobImportService implementation for the four listed product
    /// codes in all compliance regions.
    /// </summary>
    [RegisterProfiledType(
        Interface = typeof (IJobImportService),
        ProductCode = API.Configuration.ProductCode.LiveOLExtension | API.Configuration.ProductCode.AcceleratePremium | API.Configuration.ProductCode.AccelerateStandard | API.Configuration.ProductCode.DebtCollectionExtension,
        ComplianceRegion = API.Configuration.ComplianceRegion.AllRegions)]
    public class JobImportService : ImportService<IJob, IJobService>, IJobImportService
    {
        #region constant
        private const string PROPERTY_JOB_NUMBER = "Identifier"; // Job Number
        private const string PROPERTY_JOB_NAME = "Name"; // Job Name
        private const string PROPERTY_SUB_JOB_OF = "ParentJobId"; // Sub Job of
        private const string PROPERTY_DESCRIPTION = "Description"; // Description
        private const string PROPERTY_CONTACT = "Contact"; // Contact
        private const string PROPERTY_PERCENT_COMPLETE = "PercentCompleted"; // Percent Completed
        private const string PROPERTY_START_DATE = "StartDate"; // Start Date
        private const string PROPERTY_FINISHED_DATE = "EndDate"; // Finish Data
        private const string PROPERTY_MANAGER = "Manager"; // Manager
        private const string PROPERTY_LINKED_CUSTOMER = "CustomerCardId"; // Linked Customer
        private const string PROPERTY_HEADER = "IsHeader"; // Is header
        /// <summary>
        /// The column described as inactive maps to IsVisible, and IsHeaderJobActive forces this
        /// flag back to true on header jobs.
        /// </summary>
        private const string PROPERTY_INACTIVE_JOB = "IsVisible"; // Is inactive
        /// <summary>
        /// Only IsHeaderJobTrackingReimbursable checks this property, and it clears it on header
        /// jobs.
        /// </summary>
        private const string PROPERTY_TRACK_REIMBURSABLE = "IsTrackingReimbursements";
        #endregion

        /// <summary>
        /// Initializes a new instance of the JobImportService class
        /// </summary>
        /// <param name="cf"></param>
        public JobImportService(ICompanyFile cf) : base(cf)
        {
            // Allow rows to be duplicated.
            AcceptableMode = DuplicateCheckMode.Add | DuplicateCheckMode.Update | DuplicateCheckMode.SkipDuplicate;
            
            // This importer hasn't implement the functionality yet.
            AcceptableIdentifyBy = IdentifyBy.None;
        }

        /// <summary>
        /// Looks up the job a row refers to by its job number, and returns null when the number
        /// cell is empty.
        /// </summary>
        protected override IJob GetItem(ImportSettings settings)
        {
            var jobService = CompanyFile.Application.CreateService<IJobService>(CompanyFile);
            var jobNumber = GetRecordValue(PROPERTY_JOB_NUMBER);
            if (!string.IsNullOrEmpty(jobNumber))
            {
                // A number longer than 30 characters is looked up by its first 30 characters only,
                // so a 35-character number matches the job whose identifier equals its first 30
                // characters.
                return jobNumber.Length > 30 
                    ? jobService.GetJobByIdentifier(jobNumber.Substring(0, 30))
                    : jobService.GetJobByIdentifier(jobNumber);
            }
            return null;
        }

        protected override IEntityFormatter<IJob> GetFormatter()
        {
            return new JobFormatter(CompanyFile, Cache);
        }

        /// <summary>
        /// Names ImportJobChildParentLoop as the one validation code this importer gives the base
        /// class for rejecting an item, whatever the entity.
        /// </summary>
        protected override IEnumerable<ValidationCodes> GetRejectItemCodes(IJob entity)
        {
            return new[] { ValidationCodes.ImportJobChildParentLoop };
        }

        protected override void AddImportRules()
        {
            // A missing job number is the only error-level rule; every other rule registered here
            // is a warning.
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(CommonBusinessRules.StringRequired), Severity.Error, PROPERTY_JOB_NUMBER, ValidationCodes.ImportJobNumberNotFilled);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_JOB_NUMBER, ValidationCodes.ImportJobNumberSizeExceeded);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_JOB_NAME, ValidationCodes.ImportJobNameSizeExceeded);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.ReplaceNullOrEmpty), Severity.Warning, PROPERTY_JOB_NAME, ValidationCodes.ImportJobNameNotFilled);

            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_SUB_JOB_OF, ValidationCodes.ImportJobParentIdSizeExceeded);
            // Four rules share the header column. VerifyHeader normalises the raw cell text. The
            // business rules after it adjust IsHeader on the built job and can pull in opposite
            // directions: child jobs force a header, while balances, transactions or activities
            // force a detail.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(VerifyHeader), Severity.Warning, PROPERTY_HEADER);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(ValidationJobDetailHasNoChildren), Severity.Warning, PROPERTY_HEADER);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(ValidationJobHeaderHasNoBalance), Severity.Warning, PROPERTY_HEADER);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(ValidationJobHeaderHasNoTransaction), Severity.Warning, PROPERTY_HEADER);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(ValidationJobHeaderHasNoActivities), Severity.Warning, PROPERTY_HEADER);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_DESCRIPTION, ValidationCodes.ImportJobDescriptionSizeExceeded);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_CONTACT, ValidationCodes.ImportJobContactSizeExceeded);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.IsDate), Severity.Warning, PROPERTY_START_DATE, ValidationCodes.ImportJobStartDateNotDateFormat);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.IsDate), Severity.Warning, PROPERTY_FINISHED_DATE, ValidationCodes.ImportJobFinishDateNotDateFormat);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.StringMaxLength), Severity.Warning, PROPERTY_MANAGER, ValidationCodes.ImportJobManagerSizeExceeded);
            // The linked-customer column has two rules: the business rule removes the link from
            // header jobs, and GetCustomerCardById turns the customer name text into a card id.
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(IsLinkedCustomerNotAssignToHeaderJob), Severity.Warning, PROPERTY_LINKED_CUSTOMER);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(GetCustomerCardById), Severity.Warning, PROPERTY_LINKED_CUSTOMER);
            // For percent complete, rules are registered to fill an empty value, then to validate
            // and round it in VerifyPercentageCompleted, then to stop header jobs changing it in
            // IsHeaderJobNonZero.
            ImportValidationManager.AddImportRule(new ImportRuleHandler(CommonImportRules.ReplaceNullOrEmpty), Severity.Warning, PROPERTY_PERCENT_COMPLETE, ValidationCodes.ImportJobPercentageNotFilled);
            ImportValidationManager.AddImportRule(new ImportRuleHandler(VerifyPercentageCompleted), Severity.Warning, PROPERTY_PERCENT_COMPLETE);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(IsHeaderJobNonZero), Severity.Warning, PROPERTY_PERCENT_COMPLETE);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(IsHeaderJobActive), Severity.Warning, PROPERTY_INACTIVE_JOB);
            ImportValidationManager.AddImportRule(new BusinessRuleHandler(IsHeaderJobTrackingReimbursable), Severity.Warning, PROPERTY_TRACK_REIMBURSABLE);
        }

        /// <summary>
        /// Turns a linked-customer cell written as a customer name into that customer's id. A match
        /// is either the text "Name, Name2" or the company name, so a card with Name "Lee" and
        /// Name2 "Sam" matches "Lee, Sam". The first match in the customer list wins.
        /// </summary>
        private bool GetCustomerCardById(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var linkedName = value;
                // The full customer list is fetched for every non-empty cell.
                var customer = CompanyFile.Application.CreateService<ICardService>(CompanyFile)
                    .GetAllCustomers().FirstOrDefault(x => x.Name + ", " + x.Name2 == linkedName || x.CompanyName == linkedName);
                if (customer != null)
                {
                    value = customer.Id.ToString();
                    return true;
                }
                // An unmatched name is blanked and reported as ImportJobLinkCustomerNotFound.
                value = string.Empty;
                e.Result.Code = ValidationCodes.ImportJobLinkCustomerNotFound;
                return false;
            }
            // An empty cell passes unchanged.
            return true;
        }

        /// <summary>
        /// Normalises the header cell to H or D. The comparison ignores case, so "h" is accepted
        /// and kept as typed. When adding, empty or other text becomes D. When updating, any text
        /// other than H or D, including an empty string, is replaced by the existing job's current
        /// setting.
        /// </summary>
        private bool VerifyHeader(ref string value, ImportRuleArgs e)
        {
            if (e.ExistingEntity == null)
            {
                // adding
                // no allow null for header value, if record is empty, modify header to 'D' (Detail)
                if (string.IsNullOrEmpty(value))
                {
                    value = "D";
                    e.Result.Code = ValidationCodes.ImportJobHeaderNotFilled;
                    return false;
                }

                // modify header if it is wrong
                if (value.ToUpper() != "H" && value.ToUpper() != "D")
                {
                    value = "D";
                    e.Result.Code = ValidationCodes.ImportJobHeaderError;
                    return false;
                }
            }
            else
            {
                // updating
                // keep the existing header setting if the value is neither H nor D
                if (value.ToUpper() != "H" && value.ToUpper() != "D")
                {
                    // For example, an existing header job with the cell "X" gets "H" back and
                    // reports ImportJobHeaderReplace.
                    value = ((IJob)e.ExistingEntity).IsHeader ? "H" : "D";
                    e.Result.Code = ValidationCodes.ImportJobHeaderReplace;
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Verify PercentageCompleted
        /// </summary>
        /// <param name="value">PercentageCompleted value to be verified</param>
        /// <param name="e">Import validation rule arguments</param>
        /// <returns>flag if validation is passed</returns>
        private bool VerifyPercentageCompleted(ref string value, ImportRuleArgs e)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Percent signs are stripped before parsing. Parsing uses NumberStyles.Any with
                // the current culture, so "45.678%" parses as 45.678 where the decimal separator
                // is a dot.
                value = value.Replace("%", "");
                double double_value;

                //verify it is a number
                if (!double.TryParse(value, NumberStyles.Any, null, out double_value))
                {
                    // The replacement for an existing job is its stored percentage formatted as
                    // "000.00", so 7.5 becomes "007.50".
                    if (e.ExistingEntity == null)
                    {
                        // values that are not numbers will be set to 0.00
                        value = "0.00";
                        e.Result.Code = ValidationCodes.ImportJobPercentageNotValue;
                    }
                    else
                    {
                        // values that are not numbers will be set to the original percentage
                        value = ((IJob)e.ExistingEntity).PercentCompleted.ToString("000.00");
                        e.Result.Code = ValidationCodes.ImportJobPercentageReplaced;
                    }

                    return false;
                }

                // Only values above 100 are replaced. 100 itself and lower values are rounded to
                // two places and padded to three integer digits, so 45.678 becomes "045.68".
                if (double_value > 100)
                {
                    if (e.ExistingEntity == null)
                    {
                        // values above 100 will be set to 0.00
                        value = "0.00";
                        e.Result.Code = ValidationCodes.ImportJobPercentageAbove100;
                    }
                    else
                    {
                        // values above 100 will be set to the original percentage
                        value = ((IJob)e.ExistingEntity).PercentCompleted.ToString("000.00");
                        e.Result.Code = ValidationCodes.ImportJobPercentageAbove100Replaced;
                    }

                    return false;
                }


                // by default, round to 2 decimal places
                value = Math.Round(double_value, 2).ToString("000.00");

            }

            // An empty cell passes unchanged here.
            return true;
        }

        /// <summary>
        /// A detail job that already has child jobs is turned into a header and reported with
        /// ImportJobConvertToHeaderDueToChildJobs.
        /// </summary>
        private bool ValidationJobDetailHasNoChildren(object businessObject, BusinessRuleArgs e)
        {
            var job = (IJob)businessObject;
            if (!job.IsHeader && job.Children.Any())
            {
                job.IsHeader = true;
                e.Result.Code = ValidationCodes.ImportJobConvertToHeaderDueToChildJobs;
                return false;
            }
            return true;
        }

        /// <summary>
        /// This rule and the next two act only on ISAPIJob instances that are not new, are now
        /// headers, and have an IsHeader that differs from its tracked old value: an existing
        /// detail job being switched to header. Here, any job balance with a non-zero opening
        /// balance switches it back to detail.
        /// </summary>
        private bool ValidationJobHeaderHasNoBalance(object businessObject, BusinessRuleArgs e)
        {
            var job = businessObject as ISAPIJob;

            if (job != null)
            {
                if (!job.IsNew && job.IsHeader && job.TrackIsHeader.OldValue != job.TrackIsHeader.Value)
                {
                    var jobService = CompanyFile.Application.CreateService<IJobBalanceService>(CompanyFile);
                    var jobbalance = jobService.GetItemsByJobId(job.Id).Any(x => x.OpeningBalance != 0);
                    if (jobbalance)
                    {
                        job.IsHeader = false;
                        e.Result.Code = ValidationCodes.ImportJobConvertToDetailDueToExistingStartingBalance;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reverts the switch to header when the job has a non-zero cached total budget. Otherwise
        /// it scans every journal transaction for a line posted to this job.
        /// </summary>
        private bool ValidationJobHeaderHasNoTransaction(object businessObject, BusinessRuleArgs e)
        {
            var job = businessObject as ISAPIJob;

            if (job != null)
            {
                if (!job.IsNew && job.IsHeader && job.TrackIsHeader.OldValue != job.TrackIsHeader.Value)
                {
                    var journalService = CompanyFile.Application.CreateService<IJournalService>(CompanyFile);
                    if (job.CachedTotalBudget != 0 || journalService.GetAllTransactions().Where(x => x.JournalLines.Any(y => y.JobId == job.Id)).Any())
                    {
                        job.IsHeader = false;
                        e.Result.Code = ValidationCodes.ImportJobConvertToDetailDueToExistingTransaction;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reverts the switch to header when any activity slip is assigned to this job. The first
        /// count only skips the filtered scan when there are no slips at all.
        /// </summary>
        private bool ValidationJobHeaderHasNoActivities(object businessObject, BusinessRuleArgs e)
        {
            var job = businessObject as ISAPIJob;

            if (job != null)
            {
                if (!job.IsNew && job.IsHeader && job.TrackIsHeader.OldValue != job.TrackIsHeader.Value)
                {
                    var journalService = CompanyFile.Application.CreateService<IActivitySlipService>(CompanyFile);
                    if (journalService.GetAllItems().Count() > 0)
                    {
                        if (journalService.GetAllItems().Where(x => x.JobId == job.Id).Any())
                        {
                            job.IsHeader = false;
                            e.Result.Code = ValidationCodes.ImportJobConvertToDetailDueToExistingActivities;
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps a header job's percent complete fixed. For an existing header, a percentage
        /// changed by the import goes back to its tracked old value, unless the current value
        /// equals the tracked system-modified percentage. A new header with any non-zero percentage
        /// is reset to 0. Both cases report ImportJobCanNotChangePercentForHeader.
        /// </summary>
        private bool IsHeaderJobNonZero(object businessObject, BusinessRuleArgs e)
        {
            var job = (ISAPIJob)businessObject;

            if (job.IsHeader)
            {
                if (!job.IsNew && job.TrackPercentComplete.OldValue != job.TrackPercentComplete.Value &&
                    job.TrackSystemModifyPercentComplete.Value != job.TrackPercentComplete.Value)
                {
                    job.PercentCompleted = job.TrackPercentComplete.OldValue;
                    e.Result.Code = ValidationCodes.ImportJobCanNotChangePercentForHeader;
                    return false;
                }

                if (job.IsNew && job.PercentCompleted != 0)
                {
                    job.PercentCompleted = 0;
                    e.Result.Code = ValidationCodes.ImportJobCanNotChangePercentForHeader;
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// A header job cannot link a customer, so any CustomerCardId is cleared.
        /// </summary>
        private bool IsLinkedCustomerNotAssignToHeaderJob(object businessObject, BusinessRuleArgs e)
        {
            var job = (IJob)businessObject;

            if (job.IsHeader)
            {
                if (job.CustomerCardId != null)
                {
                    job.CustomerCardId = null;
                    e.Result.Code = ValidationCodes.ImportJobHeaderCannotHaveCustomerLinked;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A header job must stay visible, so an IsVisible of false is set back to true.
        /// </summary>
        private bool IsHeaderJobActive(object businessObject, BusinessRuleArgs e)
        {
            var job = (IJob)businessObject;

            if (job.IsHeader)
            {
                if (!job.IsVisible)
                {
                    job.IsVisible = true;
                    e.Result.Code = ValidationCodes.ImportJobHeaderCannotBeInactive;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A header job cannot track reimbursements, so the flag is cleared.
        /// </summary>
        private bool IsHeaderJobTrackingReimbursable(object businessObject, BusinessRuleArgs e)
        {
            var job = (IJob)businessObject;

            if (job.IsHeader)
            {
                if (job.IsTrackingReimbursements)
                {
                    job.IsTrackingReimbursements = false;
                    e.Result.Code = ValidationCodes.ImportJobHeaderCannotBeReimbursable;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the entity by handing the current records, column mappings and duplicate-check
        /// mode to the base class's Formatter.
        /// </summary>
        protected override IJob SetEntity(IJob entity)
        {
            return Formatter.SetEntity(entity, Records, Mappings, Mode);
        }
    }



}
