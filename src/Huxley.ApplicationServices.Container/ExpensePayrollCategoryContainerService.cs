/*
 * Builds and saves the editing container for an expense payroll category. Setting up a new
 * container asks the category service for a new item, then turns the item's calculation basis and
 * limit references into full category objects. Loading by id does the same and also lists the
 * employees who have an expense detail line for the category. Composite setup adds lookup values,
 * a blank exemption reference and the category's validation rules. PerformProcessing validates the
 * category and stops on errors, or on warnings unless told to ignore them. It then rebuilds the
 * exemption list from (id, type) pairs, saves through the update service, commits, applies
 * employee link changes and commits again; one lazily created category service serves every step.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System.Collections.Generic;
    using System.Linq;

    using API;

    using BusinessLayer.Framework.Core;

    using Core;

    using DataAccessLayer.Data;

    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Services.PayrollAU;

    using ServiceModel;

    using Services.API.PayrollAU.Services;
    using Services.API.Validation;

    /// <summary>
    /// The ExpensePayrollCategoryContainerService deals with processing of an ExpensePayrollCategoryContainer.
    /// </summary>
    [RegisterProfiledType(typeof(IExpensePayrollCategoryContainerService), ProductCode.Core, ComplianceRegion.None)]
    [EndpointContract(typeof(IExpensePayrollCategoryContainerService))]
    public class ExpensePayrollCategoryContainerService : ObjectContainerBusinessServiceBase<ExpensePayrollCategoryContainer, IExpensePayrollCategoryContainer>, IExpensePayrollCategoryContainerService
    {
        /// <summary>
        /// Cached category service; only GetExpensePayrollCategoryService reads or fills it, so
        /// every setup and processing step on this instance shares one service object.
        /// </summary>
        private IExpensePayrollCategoryService _entitlementPayrollCategoryService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpensePayrollCategoryContainerService"/> class.
        /// </summary>
        /// <param name="cf">
        /// The cf.
        /// </param>
        public ExpensePayrollCategoryContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// The setup container object new container.
        /// </summary>
        /// <param name="container">
        /// The container.
        /// </param>
        public override void SetupContainerObjectNewContainer(ExpensePayrollCategoryContainer container)
        {
            // The base setup runs first, so any value it gives these properties is overwritten by
            // the assignments below.
            base.SetupContainerObjectNewContainer(container);

            // The new item must be in place before the two resolvers run, because both read its
            // CalculationBasisPayrollCategory and LimitPayrollCategory references.
            container.PayrollCategory = this.GetExpensePayrollCategoryService().GetNewItem();
            this.SetCalculationBasisPayrollCategory(container);
            this.SetLimitPayrollCategory(container);
        }

        /// <summary>
        /// The setup composite object.
        /// </summary>
        /// <param name="composite">
        /// The composite.
        /// </param>
        protected override void SetupCompositeObject(CompositeObjectBase<ExpensePayrollCategoryContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // Attaches the TerminatingEarningType lookup set to the composite.
            this.SetLookupValues(composite, SetType.TerminatingEarningType);

            // A blank exemption reference is stored on the container; PerformProcessing never
            // reads it and builds its own references from ExemptList instead.
            composite.ObjectContainer.NewExemptionPayrollCategoryRef = this.GetExpensePayrollCategoryService().GetNewExpenseExemptPayrollCategoryRef();
            // The validation rules for IExpensePayrollCategory come from the same cached service
            // and are stored on the container.
            composite.ObjectContainer.ExpensePayrollCategoryRules = GetExpensePayrollCategoryService().GetValidationRules(typeof(IExpensePayrollCategory));
        }

        /// <summary>
        /// The setup container object by id.
        /// </summary>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        protected override void SetupContainerObjectById(ExpensePayrollCategoryContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            // If no category has this id, the method returns with WagesPayrollCategory,
            // LimitPayrollCategory and SelectedEmployees left unset, and the resolvers never see a
            // null category.
            container.PayrollCategory = this.GetExpensePayrollCategoryService().GetItemById(id);
            if (container.PayrollCategory == null)
            {
                return;
            }

            this.SetCalculationBasisPayrollCategory(container);
            this.SetLimitPayrollCategory(container);

            // A reference typed ExpensePayrollCategory is built for this id, and the employees
            // carrying an expense detail line for it become SelectedEmployees.
            var intEmployeePayrollDetailsService = CreateService<IIntEmployeePayrollDetailsService>();
            var payrollCategoryRef = intEmployeePayrollDetailsService.GetNewBasicPayrollCategoryRefVO(id, PayrollCategoryType.ExpensePayrollCategory);
            container.SelectedEmployees = intEmployeePayrollDetailsService.GetEmployeesWithExpenseDetailLine(payrollCategoryRef);
        }

        /// <summary>
        /// Resolves the calculation basis reference. Its type picks the service and its
        /// PayrollCategoryId picks the item; for example, type WagesGroup with id 7 loads item 7
        /// from the wages group service. Every resolved category, deductions and superannuation
        /// included, is stored in WagesPayrollCategory.
        /// </summary>
        private void SetCalculationBasisPayrollCategory(ExpensePayrollCategoryContainer container)
        {
            switch (container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum)
            {
                case ExpenseCalculationBasisPayrollCategoryType.Wages:
                    container.WagesPayrollCategory = this.CreateService<IWagesPayrollCategoryService>().GetItemById(container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseCalculationBasisPayrollCategoryType.WagesGroup:
                    container.WagesPayrollCategory = this.CreateService<IWagesGroupPayrollCategoryService>().GetItemById(container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseCalculationBasisPayrollCategoryType.Deduction:
                    container.WagesPayrollCategory = this.CreateService<IDeductionPayrollCategoryService>().GetItemById(container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseCalculationBasisPayrollCategoryType.SuperannuationDeductionBeforeTax:
                    container.WagesPayrollCategory = this.CreateService<ISuperannuationDeductionBeforeTaxPayrollCategoryService>().GetItemById(container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseCalculationBasisPayrollCategoryType.SuperannuationDeductionAfterTax:
                    container.WagesPayrollCategory = this.CreateService<ISuperannuationDeductionAfterTaxPayrollCategoryService>().GetItemById(container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
                    break;

                // For this type, and for any type not listed, WagesPayrollCategory keeps whatever
                // value it already had.
                case ExpenseCalculationBasisPayrollCategoryType.ExpensePayrollCategory:
                    break;
            }
        }

        /// <summary>
        /// Uses the same dispatch as the calculation basis resolver, but reads the limit reference
        /// and writes LimitPayrollCategory.
        /// </summary>
        private void SetLimitPayrollCategory(ExpensePayrollCategoryContainer container)
        {
            switch (container.PayrollCategory.LimitPayrollCategory.PayrollCategoryTypeEnum)
            {
                case ExpenseLimitPayrollCategoryType.Wages:
                    container.LimitPayrollCategory = this.CreateService<IWagesPayrollCategoryService>().GetItemById(container.PayrollCategory.LimitPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseLimitPayrollCategoryType.WagesGroup:
                    container.LimitPayrollCategory = this.CreateService<IWagesGroupPayrollCategoryService>().GetItemById(container.PayrollCategory.LimitPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseLimitPayrollCategoryType.Deduction:
                    container.LimitPayrollCategory = this.CreateService<IDeductionPayrollCategoryService>().GetItemById(container.PayrollCategory.LimitPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseLimitPayrollCategoryType.SuperannuationDeductionBeforeTax:
                    container.LimitPayrollCategory = this.CreateService<ISuperannuationDeductionBeforeTaxPayrollCategoryService>().GetItemById(container.PayrollCategory.LimitPayrollCategory.PayrollCategoryId);
                    break;

                case ExpenseLimitPayrollCategoryType.SuperannuationDeductionAfterTax:
                    container.LimitPayrollCategory = this.CreateService<ISuperannuationDeductionAfterTaxPayrollCategoryService>().GetItemById(container.PayrollCategory.LimitPayrollCategory.PayrollCategoryId);
                    break;

                // For this type, and for any type not listed, LimitPayrollCategory is left
                // unchanged.
                case ExpenseLimitPayrollCategoryType.ExpensePayrollCategory:
                    break;
            }
        }

        /// <summary>
        /// The perform processing.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <param name="ignoreWarnings">
        /// The ignore warnings.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable"/>.
        /// </returns>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IExpensePayrollCategoryContainer container, bool ignoreWarnings)
        {
            // A container without a category gets an empty result, and nothing is validated or
            // saved.
            var payrollCategory = container.PayrollCategory;

            if (payrollCategory == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // Initial Validation:
            var validationResults = this.ValidateObject(container.PayrollCategory, session, context);

            // Errors from the first validation stop processing before the category or its
            // exemptions are touched.
            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                return validationResults;
            }

            // Warnings stop processing only when ignoreWarnings is false. Otherwise processing
            // goes on, and these results are later replaced by those of the update.
            if (!ignoreWarnings)
            {
                if (validationResults.Any(x => x.Severity == Severity.Warning))
                {
                    return validationResults;
                }
            }

            // Update exempt lists:
            if (container.ExemptList != null)
            {
                // A non-null ExemptList replaces the category's exemptions completely: an empty
                // list removes them all, and a null list leaves them as they were.
                payrollCategory.ExemptWagesPayrollCategories.Clear();

                foreach (var exempt in container.ExemptList)
                {
                    var newExpensePayrollCategoryRef = GetExpensePayrollCategoryService().GetNewExpenseExemptPayrollCategoryRef();

                    // Item1 becomes the referenced category id and Item2 is cast to
                    // ExpenseExemptPayrollCategoryType. For example, (12, 3) yields a reference to
                    // category 12 with the enum member whose value is 3.
                    newExpensePayrollCategoryRef.PayrollCategoryId = exempt.Item1;
                    newExpensePayrollCategoryRef.PayrollCategoryTypeEnum = (ExpenseExemptPayrollCategoryType) exempt.Item2;
                    payrollCategory.ExemptWagesPayrollCategories.Add(newExpensePayrollCategoryRef);
                }
            }

            // The initial value is discarded, because the out argument of the update call below
            // always overwrites it.
            IExpensePayrollCategory packagePayrollCategory = payrollCategory;

            // The update's validation results replace the earlier ones. The packaged category goes
            // back onto the container even when the update reports errors.
            validationResults = UpdateServiceObject<ISAPIExpensePayrollCategoryService, IExpensePayrollCategory>(payrollCategory, out packagePayrollCategory);

            container.PayrollCategory = packagePayrollCategory;

            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                return validationResults;
            }

            // The category is committed before any employee links change; the link reference below
            // is built from packagePayrollCategory.Id.
            session.SubmitChanges();

            // Links change only when both lists are non-null. If either list is null, both the
            // removals and the additions are skipped.
            if (container.RemoveLinkedEmployees != null && container.AddLinkedEmployees != null)
            {
                var employeePayrollDetailsService = this.CreateService<IIntEmployeePayrollDetailsService>();
                var basicPayrollCategoryRefVo = employeePayrollDetailsService.GetNewBasicPayrollCategoryRefVO(packagePayrollCategory.Id, PayrollCategoryType.ExpensePayrollCategory);

                employeePayrollDetailsService.UpdateEmployeesWithPayrollDetailLine(
                    basicPayrollCategoryRefVo,
                    container.RemoveLinkedEmployees,
                    container.AddLinkedEmployees);
            }

            // This second commit runs whether or not the link block executed.
            session.SubmitChanges();

            return validationResults;
        }

        /// <summary>
        /// Creates the category service on first call and caches it in
        /// _entitlementPayrollCategoryService for all later calls.
        /// </summary>
        private IExpensePayrollCategoryService GetExpensePayrollCategoryService()
        {
            return this._entitlementPayrollCategoryService ?? (this._entitlementPayrollCategoryService = this.CreateService<IExpensePayrollCategoryService>());
        }
    }
}
