/*
 * Loads, prepares and saves containers that wrap one entitlement payroll category. A new container
 * gets a blank category. Loading by id also fetches the category it is calculated from (wages or
 * hourly group) and the employees linked to it. Every composite also gets the lookup set, a blank
 * exemption reference and validation rules. PerformProcessing validates the category, rebuilds its
 * exemptions, saves it through the SAPI service and commits. It then updates employee links and
 * commits again. All these steps share one category service that is created lazily.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.PayrollAU;
    using VALNEVIK.Huxley.ApplicationServices.Container.API;
    using VALNEVIK.Huxley.ApplicationServices.Core;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.DataAccessLayer.Data;
    using VALNEVIK.Huxley.ServiceModel;
    using VALNEVIK.Huxley.Services;
    using VALNEVIK.Huxley.Services.API.Validation;
    using VALNEVIK.Huxley.Services.API.PayrollAU.Services;

    [RegisterProfiledType(typeof(IEntitlementPayrollCategoryContainerService), ProductCode.Payroll, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IEntitlementPayrollCategoryContainerService))]
    public class EntitlementPayrollCategoryContainerService
        : ObjectContainerBusinessServiceBase<EntitlementPayrollCategoryContainer, IEntitlementPayrollCategoryContainer>,
          IEntitlementPayrollCategoryContainerService
    {
        /// <summary>
        /// Created on the first call to GetEntitlementPayrollCategoryService and reused by every
        /// later step in this instance.
        /// </summary>
        private IEntitlementPayrollCategoryService _entitlementPayrollCategoryService;

        public EntitlementPayrollCategoryContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        public override void SetupContainerObjectNewContainer(EntitlementPayrollCategoryContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            container.PayrollCategory = GetEntitlementPayrollCategoryService().GetNewItem();
        }

        protected override void SetupCompositeObject(CompositeObjectBase<EntitlementPayrollCategoryContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetLookupValues(composite, SetType.HuxEntitlementPayrollCategory);
            // A blank exemption reference for the client to use as a template when it adds
            // exemption rows.
            composite.ObjectContainer.NewExemptionPayrollCategoryRef = GetEntitlementPayrollCategoryService().GetNewExemptionPayrollCategoryRef();

            composite.ObjectContainer.EntitlementPayrollCategoryRules = GetEntitlementPayrollCategoryService().GetValidationRules(typeof(IEntitlementPayrollCategory));
        }

        protected override void SetupContainerObjectById(EntitlementPayrollCategoryContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            container.PayrollCategory = GetEntitlementPayrollCategoryService().GetItemById(id);

            // An unknown id leaves PayrollCategory null, and no basis category or linked employees
            // are loaded.
            if (container.PayrollCategory == null)
            {
                return;
            }

            // Set selected Hours/Wages payroll category                
            if (container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum ==
                EntitlementCalculationBasisPayrollCategoryType.WagesPayrollCategory)
            {
                // Only the property matching the basis type is filled; any other basis type leaves
                // both WagesPayrollCategory and HourlyGroupPayrollCategory null.
                container.WagesPayrollCategory =
                    CreateService<IWagesPayrollCategoryService>().GetItemById(
                        container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
            }
            else if (container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum ==
                     EntitlementCalculationBasisPayrollCategoryType.HourlyGroupPayrollCategory)
            {
                container.HourlyGroupPayrollCategory =
                    CreateService<IHourlyGroupPayrollCategoryService>().GetItemById(
                        container.PayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
            }

            // Lists the employees whose payroll details have an entitlement line referring to this
            // category id.
            var empPayrollDetailsService = this.CreateService<IIntEmployeePayrollDetailsService>();
            var vo = empPayrollDetailsService.GetNewBasicPayrollCategoryRefVO(id, PayrollCategoryType.Entitlement);
            container.SelectedEmployees = empPayrollDetailsService.GetEmployeesWithEntitlementDetailLine(vo);
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(
            IDataContext session,
            IValidationContext context,
            IEntitlementPayrollCategoryContainer container,
            bool ignoreWarnings)
        {
            IEntitlementPayrollCategory obj = container.PayrollCategory;

            // With no category there is nothing to validate or save, so the call returns no
            // results and commits nothing.
            if (obj == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var results = ValidateObject(container.PayrollCategory, session, context);
            // Errors always stop the save. Warnings stop it unless ignoreWarnings is set, so a
            // result set holding only warnings goes through when ignoreWarnings is true.
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }
            else if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning))
            {
                return results;
            }

            // Update container and set new items again
            if (container.ExemptList != null)
            {
                // A non-null ExemptList replaces every existing exemption, and an empty list
                // removes them all. Each tuple maps Item1 to the category id and Item2 to the
                // exemption type. A null list leaves the exemptions unchanged.
                obj.ExemptPayrollCategories.Clear();
                foreach (Tuple<int, int> item in container.ExemptList)
                {
                    var ref1 = GetEntitlementPayrollCategoryService().GetNewExemptionPayrollCategoryRef();
                    ref1.PayrollCategoryId = item.Item1;
                    ref1.PayrollCategoryTypeEnum = (EntitlementExemptPayrollCategoryType)item.Item2;

                    obj.ExemptPayrollCategories.Add(ref1);
                }
            }

            // Validation results are replaced here, so the caller gets only the save results. The
            // saved copy replaces the container's category even if the save reported errors.
            results = UpdateServiceObject<ISAPIEntitlementPayrollCategoryService, IEntitlementPayrollCategory>(obj, out IEntitlementPayrollCategory savedObj);
            container.PayrollCategory = savedObj;

            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }

            // Commits the category before the employee links are written against savedObj.Id.
            session.SubmitChanges();

            // Both lists must be non-null; if either one is null, no employee links change.
            if (container.RemoveLinkedEmployees != null && container.AddLinkedEmployees != null)
            {
                var empPayrollDetailsService = this.CreateService<IIntEmployeePayrollDetailsService>();
                var vo = empPayrollDetailsService.GetNewBasicPayrollCategoryRefVO(savedObj.Id, PayrollCategoryType.Entitlement);

                empPayrollDetailsService.UpdateEmployeesWithPayrollDetailLine(vo, container.RemoveLinkedEmployees, container.AddLinkedEmployees);
            }

            // Second commit persists the employee link changes made above.
            session.SubmitChanges();

            return results;
        }

        /// <summary>
        /// The ?? operator creates the service on first use and stores it in the field.
        /// </summary>
        private IEntitlementPayrollCategoryService GetEntitlementPayrollCategoryService()
        {
            return _entitlementPayrollCategoryService ?? (_entitlementPayrollCategoryService = CreateService<IEntitlementPayrollCategoryService>());
        }
    }
}
