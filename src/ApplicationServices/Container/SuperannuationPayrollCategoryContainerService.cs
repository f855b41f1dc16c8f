/*
 * Builds and saves a composite container that holds one AU superannuation payroll category: an
 * expense, an after-tax deduction or a before-tax deduction. The GetNew and GetById methods first
 * obtain the composite from the base class and put the main category into the container. They then
 * add blank before-tax and after-tax deduction items, and load the wages or wages-group categories
 * that the main category refers to for its calculation basis and its limit. On save, the base
 * class calls PreValidateContainer and PerformProcessing. PerformProcessing validates the main
 * category, updates it through the service for its concrete type, submits the session and then
 * relinks employees. Each helper service is created once per instance on first use and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Registered under the Payroll product and the AU compliance region, and exposed as the
    /// endpoint for ISuperannuationPayrollCategoryContainerService.
    /// </summary>
    [RegisterProfiledType(typeof(ISuperannuationPayrollCategoryContainerService), ProductCode.Payroll, ComplianceRegion.AU)]
    [EndpointContract(typeof(ISuperannuationPayrollCategoryContainerService))]
    public class SuperannuationPayrollCategoryContainerService : ObjectContainerBusinessServiceBase<SuperannuationPayrollCategoryContainer, ISuperannuationPayrollCategoryContainer>, ISuperannuationPayrollCategoryContainerService
    {
        /// <summary>
        /// Cached helper services, all null until their matching Get...Service method creates them
        /// through CreateService. They are never assigned anywhere else.
        /// </summary>
        private IIntSuperannuationExpensePayrollCategoryService _superannuationExpensePayrollCategoryService;
        private IIntSuperannuationDeductionAfterTaxPayrollCategoryService _superannuationDeductionAfterTaxPayrollCategoryService;
        private IIntSuperannuationDeductionBeforeTaxPayrollCategoryService _superannuationDeductionBeforeTaxPayrollCategoryService;
        private IIntWagesPayrollCategoryService _wagesPayrollCategoryService;
        private IIntWagesGroupPayrollCategoryService _wagesGroupPayrollCategoryService;
        private IIntEmployeePayrollDetailsService _employeePayrollDetailsService;

        /// <summary>
        /// Takes only the company file and hands it to the base class. Every helper service is
        /// created lazily afterwards, not here.
        /// </summary>
        public SuperannuationPayrollCategoryContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Calls the base setup first, then applies user preferences and the lookup values for the
        /// SuperannuationPayrollCategory set to the composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<SuperannuationPayrollCategoryContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetUserPreferences(composite);
            SetLookupValues(composite, SetType.SuperannuationPayrollCategory);

            var container = composite.ObjectContainer;
        }

        /// <summary>
        /// Returns null rather than throwing when the base class yields no composite or the
        /// composite has no container, so callers must check for null.
        /// </summary>
        public ICompositeObject<ISuperannuationPayrollCategoryContainer> GetNewSuperannuationExpenseServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer;
            if (container == null) return null;

            // The main category must be set before the two Set...PayrollCategory helpers run,
            // because both read it and do nothing while it is null.
            container.SuperannuationPayrollCategory = GetSuperannuationExpenseCategoryService().GetNewItem();
            SetSuperannuationDeductionBeforeAndAfterTaxCategory(container);

            // Calculation-basis lookups are filled before limit lookups. The two write to
            // different container properties, so the order does not change the result.
            SetCalcBasisWagesAndGroupPayrollCategory(container);
            SetWagesAndGroupPayrollCategory(container);

            return composite;
        }

        /// <summary>
        /// Same sequence as the expense variant, but the main category is a new after-tax deduction
        /// item. That item is then created a second time for the
        /// SuperannuationDeductionAfterTaxPayrollCategory property by the helper.
        /// </summary>
        public ICompositeObject<ISuperannuationPayrollCategoryContainer> GetNewSuperannuationDeductionAfterTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer;
            if (container == null) return null;

            container.SuperannuationPayrollCategory = GetSuperannuationDeductionAfterTaxPayrollCategoryService().GetNewItem();
            SetSuperannuationDeductionBeforeAndAfterTaxCategory(container);

            SetCalcBasisWagesAndGroupPayrollCategory(container);
            SetWagesAndGroupPayrollCategory(container);

            return composite;
        }

        /// <summary>
        /// Before-tax counterpart of the two methods above, with the same null handling and the
        /// same order of helper calls.
        /// </summary>
        public ICompositeObject<ISuperannuationPayrollCategoryContainer> GetNewSuperannuationDeductionBeforeTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer;
            if (container == null) return null;

            container.SuperannuationPayrollCategory = GetSuperannuationDeductionBeforeTaxPayrollCategoryService().GetNewItem();
            SetSuperannuationDeductionBeforeAndAfterTaxCategory(container);

            SetCalcBasisWagesAndGroupPayrollCategory(container);
            SetWagesAndGroupPayrollCategory(container);

            return composite;
        }

        /// <summary>
        /// Loads an existing expense category by id and also fills SelectedLinkedEmployees with the
        /// employees whose payroll details hold a line for it.
        /// </summary>
        public ICompositeObject<ISuperannuationPayrollCategoryContainer> GetByIdSuperannuationExpenseServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer;
            if (container == null) return null;

            // If GetItemById returns null, the later helpers skip their lookups, but the employee
            // query below still runs with this id.
            container.SuperannuationPayrollCategory = GetSuperannuationExpenseCategoryService().GetItemById(id);
            // The reference pairs the id with its category type. For example, id 12 with
            // SuperannuationExpense identifies only the expense category 12, not a deduction that
            // also has id 12.
            var basicPayrollCategoryRef = GetEmployeePayrollDetailsService().GetNewBasicPayrollCategoryRefVO(id, PayrollCategoryType.SuperannuationExpense);
            // The ids are copied into a new list and wrapped read-only, so callers of the
            // container cannot add or remove entries through it.
            container.SelectedLinkedEmployees = new List<int>(GetEmployeePayrollDetailsService().GetEmployeesWithSuperExpenseDetailLine(basicPayrollCategoryRef)).AsReadOnly();
            SetSuperannuationDeductionBeforeAndAfterTaxCategory(container);

            SetCalcBasisWagesAndGroupPayrollCategory(container);
            SetWagesAndGroupPayrollCategory(container);

            return composite;
        }

        /// <summary>
        /// After-tax version of the by-id load. It queries employees through the after-tax detail
        /// line method and uses the SuperannuationDeductionAfterTax type in the reference.
        /// </summary>
        public ICompositeObject<ISuperannuationPayrollCategoryContainer> GetByIdSuperannuationDeductionAfterTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer;
            if (container == null) return null;

            container.SuperannuationPayrollCategory = GetSuperannuationDeductionAfterTaxPayrollCategoryService().GetItemById(id);
            var basicPayrollCategoryRef = GetEmployeePayrollDetailsService().GetNewBasicPayrollCategoryRefVO(id, PayrollCategoryType.SuperannuationDeductionAfterTax);
            container.SelectedLinkedEmployees = new List<int>(GetEmployeePayrollDetailsService().GetEmployeesWithSuperDeductionAfterTaxDetailLine(basicPayrollCategoryRef)).AsReadOnly();
            SetSuperannuationDeductionBeforeAndAfterTaxCategory(container);

            SetCalcBasisWagesAndGroupPayrollCategory(container);
            SetWagesAndGroupPayrollCategory(container);

            return composite;
        }

        /// <summary>
        /// Before-tax version of the by-id load. The category type passed in the reference must
        /// match the service used to load the item, or the linked employees would belong to another
        /// category.
        /// </summary>
        public ICompositeObject<ISuperannuationPayrollCategoryContainer> GetByIdSuperannuationDeductionBeforeTaxServiceContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null) return null;

            var container = composite.ObjectContainer;
            if (container == null) return null;

            container.SuperannuationPayrollCategory = GetSuperannuationDeductionBeforeTaxPayrollCategoryService().GetItemById(id);
            var basicPayrollCategoryRef = GetEmployeePayrollDetailsService().GetNewBasicPayrollCategoryRefVO(id, PayrollCategoryType.SuperannuationDeductionBeforeTax);
            container.SelectedLinkedEmployees = new List<int>(GetEmployeePayrollDetailsService().GetEmployeesWithSuperDeductionBeforeTaxDetailLine(basicPayrollCategoryRef)).AsReadOnly();
            SetSuperannuationDeductionBeforeAndAfterTaxCategory(container);

            SetCalcBasisWagesAndGroupPayrollCategory(container);
            SetWagesAndGroupPayrollCategory(container);

            return composite;
        }

        /// <summary>
        /// Sets both deduction properties to fresh items in every case, even when the main category
        /// was loaded by id. These properties never carry saved data from this class.
        /// </summary>
        private void SetSuperannuationDeductionBeforeAndAfterTaxCategory(ISuperannuationPayrollCategoryContainer container)
        {
            container.SuperannuationDeductionAfterTaxPayrollCategory = GetSuperannuationDeductionAfterTaxPayrollCategoryService().GetNewItem();
            container.SuperannuationDeductionBeforeTaxPayrollCategory = GetSuperannuationDeductionBeforeTaxPayrollCategoryService().GetNewItem();
        }

        /// <summary>
        /// Fills the lookup for the category's limit. When the limit type is SuperWagesCategory,
        /// WagesPayrollCategory is loaded. When it is SuperWagesGroupCategory,
        /// WagesGroupPayrollCategory is loaded. For any other type both properties are left as they
        /// were.
        /// </summary>
        private void SetWagesAndGroupPayrollCategory(ISuperannuationPayrollCategoryContainer container)
        {
            if (container.SuperannuationPayrollCategory == null) return;

            // LimitPayrollCategory is read without a null check, so a category that passes the
            // check above is expected to carry one.
            if (container.SuperannuationPayrollCategory.LimitPayrollCategory.PayrollCategoryTypeEnum == SuperLimitPayrollCategoryType.SuperWagesCategory)
            {
                container.WagesPayrollCategory = GetWagesPayrollCategoryService().GetItemById(container.SuperannuationPayrollCategory.LimitPayrollCategory.PayrollCategoryId);
            }
            else if (container.SuperannuationPayrollCategory.LimitPayrollCategory.PayrollCategoryTypeEnum == SuperLimitPayrollCategoryType.SuperWagesGroupCategory)
            {
                container.WagesGroupPayrollCategory = GetWagesGroupPayrollCategoryService().GetItemById(container.SuperannuationPayrollCategory.LimitPayrollCategory.PayrollCategoryId);
            }
        }

        /// <summary>
        /// Calculation-basis twin of the limit helper. It loads into the CalculationBasis...
        /// properties, choosing the wages or wages-group service from the basis type and leaving
        /// both untouched for any other type.
        /// </summary>
        private void SetCalcBasisWagesAndGroupPayrollCategory(ISuperannuationPayrollCategoryContainer container)
        {
            if (container.SuperannuationPayrollCategory == null) return;

            if (container.SuperannuationPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum == SuperCalculationBasisPayrollCategoryType.SuperCalcBasisWagesCategory)
            {
                container.CalculationBasisWagesPayrollCategory = GetWagesPayrollCategoryService().GetItemById(container.SuperannuationPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
            }
            else if (container.SuperannuationPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum == SuperCalculationBasisPayrollCategoryType.SuperCalcBasisWagesGroupCategory)
            {
                container.CalculationBasisWagesGroupPayrollCategory = GetWagesGroupPayrollCategoryService().GetItemById(container.SuperannuationPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
            }
        }


        /// <summary>
        /// Rejects a container with no main category by throwing ArgumentException, rather than
        /// returning a validation result as PerformProcessing does.
        /// </summary>
        protected override void PreValidateContainer(ISuperannuationPayrollCategoryContainer container)
        {
            if (container.SuperannuationPayrollCategory == null)
            {
                throw new ArgumentException("You must provide an superannuation payroll category to process", "container");
            }
        }

        /// <summary>
        /// Returns the validation results without saving when any result is an error, or when any
        /// is a warning and ignoreWarnings is false. Otherwise the results returned are those from
        /// the update, not from the first validation.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ISuperannuationPayrollCategoryContainer container, bool ignoreWarnings)
        {
            if (container.SuperannuationPayrollCategory == null)
            {
                // A container without a main category saves nothing and reports no problems here.
                return Enumerable.Empty<IValidationResult>();
            }

            var validationResults = ValidateObject(container.SuperannuationPayrollCategory, session, context);

            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                return validationResults;
            }

            // Errors always block the save. Warnings block it only when the caller has not asked
            // to ignore them.
            if (!ignoreWarnings)
            {
                if (validationResults.Any(x => x.Severity == Severity.Warn))
                {
                    return validationResults;
                }
            }

            // The type checks run in the order expense, after-tax, before-tax, and the first
            // interface the object implements decides which service saves it.
            if (container.SuperannuationPayrollCategory is ISuperannuationExpensePayrollCategory)
            {
                validationResults = UpdateServiceObject<IIntSuperannuationExpensePayrollCategoryService, ISuperannuationExpensePayrollCategory>(container.SuperannuationPayrollCategory as ISuperannuationExpensePayrollCategory, out var superExpensePayrollCategory);
                // The updated object from the service replaces the container's category, so
                // SaveEmployeeDetails reads the Id from the saved instance.
                container.SuperannuationPayrollCategory = superExpensePayrollCategory;
            }
            else if (container.SuperannuationPayrollCategory is ISuperannuationDeductionAfterTaxPayrollCategory)
            {
                validationResults = UpdateServiceObject<IIntSuperannuationDeductionAfterTaxPayrollCategoryService, ISuperannuationDeductionAfterTaxPayrollCategory>(container.SuperannuationPayrollCategory as ISuperannuationDeductionAfterTaxPayrollCategory, out var superAfterTaxPayrollCategory);
                container.SuperannuationPayrollCategory = superAfterTaxPayrollCategory;
            }
            else if (container.SuperannuationPayrollCategory is ISuperannuationDeductionBeforeTaxPayrollCategory)
            {
                validationResults = UpdateServiceObject<IIntSuperannuationDeductionBeforeTaxPayrollCategoryService, ISuperannuationDeductionBeforeTaxPayrollCategory>(container.SuperannuationPayrollCategory as ISuperannuationDeductionBeforeTaxPayrollCategory, out var superBeforeTaxPayrollCategory);
                container.SuperannuationPayrollCategory = superBeforeTaxPayrollCategory;
            }
            else
            {
                // Any other implementation of the category type is refused with an exception
                // before anything is submitted.
                throw new Exception($"By design this method does not support saving of SuperannuationPayrollCategory that is type of {container.SuperannuationPayrollCategory.GetType()}");
            }


            // Submitted after the category update and before employee linking, whatever results
            // the update returned.
            session.SubmitChanges();

            // Employee links are updated only after the category has been replaced in the
            // container, because SaveEmployeeDetails takes the category Id from it.
            SaveEmployeeDetails(container);

            return validationResults;
        }


        /// <summary>
        /// Dispatches on the same three interfaces as PerformProcessing and builds a category
        /// reference of the matching type. It then passes the remove and add lists to
        /// UpdateEmployeesWithPayrollDetailLine. If either list is null, no employee links change
        /// for any category type.
        /// </summary>
        private void SaveEmployeeDetails(ISuperannuationPayrollCategoryContainer container)
        {
            if (container.SuperannuationPayrollCategory is ISuperannuationExpensePayrollCategory)
            {
                var superannuationExpensePayrollCategory = container.SuperannuationPayrollCategory as ISuperannuationExpensePayrollCategory;
                var updatedPayrollCategoryId = superannuationExpensePayrollCategory.Id;

                if (container.RemoveLinkedEmployees != null && container.AddLinkedEmployees != null)
                {
                    var basicPayrollCategoryRef = GetEmployeePayrollDetailsService().GetNewBasicPayrollCategoryRefVO(updatedPayrollCategoryId, PayrollCategoryType.SuperannuationExpense);
                    // IsUserDefined is true only when the calculation basis is UserDefined. For
                    // example, a category with any other basis sends false with its reference.
                    basicPayrollCategoryRef.IsUserDefined = superannuationExpensePayrollCategory.CalculationBasis == SuperannuationCalculationBasis.UserDefined ? true : false;
                    // Both sequences are copied with ToList before the call, so the service
                    // receives lists taken from the container at this moment.
                    GetEmployeePayrollDetailsService().UpdateEmployeesWithPayrollDetailLine(basicPayrollCategoryRef, container.RemoveLinkedEmployees.ToList(), container.AddLinkedEmployees.ToList());
                }
            }
            else if (container.SuperannuationPayrollCategory is ISuperannuationDeductionAfterTaxPayrollCategory)
            {
                var superannuationDeductionAfterTaxCategory = container.SuperannuationPayrollCategory as ISuperannuationDeductionAfterTaxPayrollCategory;
                var updatedPayrollCategoryId = superannuationDeductionAfterTaxCategory.Id;

                if (container.RemoveLinkedEmployees != null && container.AddLinkedEmployees != null)
                {
                    // Same linking step for an after-tax deduction, with the
                    // SuperannuationDeductionAfterTax type in the reference.
                    var basicPayrollCategoryRef = GetEmployeePayrollDetailsService().GetNewBasicPayrollCategoryRefVO(updatedPayrollCategoryId, PayrollCategoryType.SuperannuationDeductionAfterTax);
                    basicPayrollCategoryRef.IsUserDefined = superannuationDeductionAfterTaxCategory.CalculationBasis == SuperannuationCalculationBasis.UserDefined ? true : false;
                    GetEmployeePayrollDetailsService().UpdateEmployeesWithPayrollDetailLine(basicPayrollCategoryRef, container.RemoveLinkedEmployees.ToList(), container.AddLinkedEmployees.ToList());
                }
            }
            else if (container.SuperannuationPayrollCategory is ISuperannuationDeductionBeforeTaxPayrollCategory)
            {
                var superannuationDeductionBeforeTaxCategory = container.SuperannuationPayrollCategory as ISuperannuationDeductionBeforeTaxPayrollCategory;
                var updatedPayrollCategoryId = superannuationDeductionBeforeTaxCategory.Id;

                if (container.RemoveLinkedEmployees != null && container.AddLinkedEmployees != null)
                {
                    // Same linking step for a before-tax deduction, with the
                    // SuperannuationDeductionBeforeTax type in the reference.
                    var basicPayrollCategoryRef = GetEmployeePayrollDetailsService().GetNewBasicPayrollCategoryRefVO(updatedPayrollCategoryId, PayrollCategoryType.SuperannuationDeductionBeforeTax);
                    basicPayrollCategoryRef.IsUserDefined = superannuationDeductionBeforeTaxCategory.CalculationBasis == SuperannuationCalculationBasis.UserDefined ? true : false;
                    GetEmployeePayrollDetailsService().UpdateEmployeesWithPayrollDetailLine(basicPayrollCategoryRef, container.RemoveLinkedEmployees.ToList(), container.AddLinkedEmployees.ToList());
                }
            }
        }

        /// <summary>
        /// Lazy accessor: creates the service on the first call, stores it in the field, and
        /// returns the stored instance on every later call.
        /// </summary>
        private IIntSuperannuationExpensePayrollCategoryService GetSuperannuationExpenseCategoryService()
        {
            return _superannuationExpensePayrollCategoryService ?? (_superannuationExpensePayrollCategoryService = CreateService<IIntSuperannuationExpensePayrollCategoryService>());
        }

        /// <summary>
        /// Lazy accessor for the after-tax deduction service. It is used both for the main
        /// after-tax category and for the blank after-tax item in every container.
        /// </summary>
        private IIntSuperannuationDeductionAfterTaxPayrollCategoryService GetSuperannuationDeductionAfterTaxPayrollCategoryService()
        {
            return _superannuationDeductionAfterTaxPayrollCategoryService ?? (_superannuationDeductionAfterTaxPayrollCategoryService = CreateService<IIntSuperannuationDeductionAfterTaxPayrollCategoryService>());
        }

        /// <summary>
        /// Lazy accessor for the before-tax deduction service, shared by the main before-tax paths
        /// and the blank before-tax item.
        /// </summary>
        private IIntSuperannuationDeductionBeforeTaxPayrollCategoryService GetSuperannuationDeductionBeforeTaxPayrollCategoryService()
        {
            return _superannuationDeductionBeforeTaxPayrollCategoryService ?? (_superannuationDeductionBeforeTaxPayrollCategoryService = CreateService<IIntSuperannuationDeductionBeforeTaxPayrollCategoryService>());
        }

        /// <summary>
        /// Lazy accessor for the wages service, shared by the limit and calculation-basis lookups.
        /// </summary>
        private IIntWagesPayrollCategoryService GetWagesPayrollCategoryService()
        {
            return _wagesPayrollCategoryService ?? (_wagesPayrollCategoryService = CreateService<IIntWagesPayrollCategoryService>());
        }

        /// <summary>
        /// Lazy accessor for the wages-group service, shared by the limit and calculation-basis
        /// lookups.
        /// </summary>
        private IIntWagesGroupPayrollCategoryService GetWagesGroupPayrollCategoryService()
        {
            return _wagesGroupPayrollCategoryService ?? (_wagesGroupPayrollCategoryService = CreateService<IIntWagesGroupPayrollCategoryService>());
        }

        /// <summary>
        /// Lazy accessor for the employee payroll details service. It builds category references,
        /// lists linked employees on load and updates employee detail lines on save.
        /// </summary>
        private IIntEmployeePayrollDetailsService GetEmployeePayrollDetailsService()
        {
            return _employeePayrollDetailsService ?? (_employeePayrollDetailsService = CreateService<IIntEmployeePayrollDetailsService>());
        }
    }
}
