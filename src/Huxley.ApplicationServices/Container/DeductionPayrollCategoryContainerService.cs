/*
 * Loads and saves a deduction payroll category together with the wage items it refers to. Setup
 * fills the composite with user preferences, pay-period lookups, a new exemption reference and the
 * allowable exemptions list. Loading by id or as new fetches the deduction and then resolves its
 * calculation-basis and limit references into wages or wages-group items. Saving validates the
 * deduction, persists it, optionally relinks employees using the saved entity's id, and submits
 * the session. Helper services are created on first use and cached in fields for the life of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>Container service for deduction payroll categories</summary>
	[RegisterProfiledType(typeof(IDeductionPayrollCategoryContainerService), ProductCode.Basic, ComplianceRegion.Generic)]
	[EndpointContract(typeof(IDeductionPayrollCategoryContainerService))]
	public class DeductionPayrollCategoryContainerService
		: ObjectContainerBusinessServiceBase<DeductionPayrollCategoryContainer, IDeductionPayrollCategoryContainer>,
		  IDeductionPayrollCategoryContainerService
	{
		/// <summary>
		/// Null until the matching Get...Service helper first runs, then reused by every later call
		/// on this instance.
		/// </summary>
		private IIntDeductionPayrollCategoryService _deductionPayrollCategoryService;
		private IIntEmployeePayrollDetailsService _employeePayrollDetailsService;
		private IIntWagesPayrollCategoryService _wagesPayrollCategoryService;
		private IIntWagesGroupPayrollCategoryService _wagesGroupPayrollCategoryService;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeductionPayrollCategoryContainerService"/> class.
		/// </summary>
		/// <param name="cf">The cf.</param>
		public DeductionPayrollCategoryContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		/// <summary>
		/// Create and populate the composite object
		/// </summary>
		/// <param name="composite">The composite.</param>
		protected override void SetupCompositeObject(CompositeObjectBase<DeductionPayrollCategoryContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetUserPreferences(composite);
			SetLookupValues(composite, SetType.PaycheckHistoryPayPeriod); // repeating frequency

			// Preferences and lookups are applied before this check, so they are set even without
			// a container; only the exemption data below needs one.
			DeductionPayrollCategoryContainer container = composite.ObjectContainer;
			if (container == null)
			{
				return;
			}

			IIntDeductionPayrollCategoryService s = GetDeductionPayrollCategoryService();
			// Both exemption values come from the same cached deduction service instance.
			container.NewDeductionExemptPayrollCategoryRef = s.GetNewDeductionExemptPayrollCategoryRef();

			// ToList runs the query now, so the serializable container holds a concrete list
			// rather than a deferred sequence.
			container.AllAllowableExemptions = s.GetAllAllowableExemptions().ToList();
		}

		protected override void SetupContainerObjectById(DeductionPayrollCategoryContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);

			// The deduction must be assigned before the resolution call, because
			// SetWagesAndLimitGroupPayrollCategory reads it from the container.
			container.DeductionPayrollCategory = GetDeductionPayrollCategoryService().GetItemById(id);
			SetWagesAndLimitGroupPayrollCategory(container);
		}

		public override void SetupContainerObjectNewContainer(DeductionPayrollCategoryContainer container)
		{
			base.SetupContainerObjectNewContainer(container);

			IIntDeductionPayrollCategoryService service = GetDeductionPayrollCategoryService();
			// A new item goes through the same resolution as a loaded one, so its default basis
			// and limit types decide which wage fields get filled.
			container.DeductionPayrollCategory = service.GetNewItem();

			SetWagesAndLimitGroupPayrollCategory(container);
		}

		/// <summary>
		/// Basis and limit are resolved independently, and each type picks one field: Wages fills
		/// WagesPayrollCategory or LimitPayrollCategory, WagesGroup fills WagesGroupPayrollCategory
		/// or LimitGroupPayrollCategory, and any other type fills neither. For example, basis
		/// WagesGroup with limit Wages fills WagesGroupPayrollCategory and LimitPayrollCategory.
		/// Both references are dereferenced unchecked, so they must exist whenever the category
		/// does.
		/// </summary>
		private void SetWagesAndLimitGroupPayrollCategory(DeductionPayrollCategoryContainer container)
		{
			if (container.DeductionPayrollCategory == null)
			{
				// With no deduction, every wage and limit field on the container is left
				// untouched.
				return;
			}

			if (container.DeductionPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum
			    == DeductionCalculationBasisPayrollCategoryType.Wages)
			{
				IIntWagesPayrollCategoryService wagesService = GetWagesPayrollCategoryService();
				container.WagesPayrollCategory = wagesService.GetItemById(container.DeductionPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
			}
			else if (container.DeductionPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryTypeEnum
			         == DeductionCalculationBasisPayrollCategoryType.WagesGroup)
			{
				IIntWagesGroupPayrollCategoryService wagesService = GetWagesGroupPayrollCategoryService();
				container.WagesGroupPayrollCategory = wagesService.GetItemById(container.DeductionPayrollCategory.CalculationBasisPayrollCategory.PayrollCategoryId);
			}

			if (container.DeductionPayrollCategory.LimitPayrollCategory.PayrollCategoryTypeEnum
			    == DeductionLimitPayrollCategoryType.Wages)
			{
				IIntWagesPayrollCategoryService wagesService = GetWagesPayrollCategoryService();
				container.LimitPayrollCategory = wagesService.GetItemById(container.DeductionPayrollCategory.LimitPayrollCategory.PayrollCategoryId);
			}
			else if (container.DeductionPayrollCategory.LimitPayrollCategory.PayrollCategoryTypeEnum
			         == DeductionLimitPayrollCategoryType.WagesGroup)
			{
				IIntWagesGroupPayrollCategoryService wagesService = GetWagesGroupPayrollCategoryService();
				container.LimitGroupPayrollCategory = wagesService.GetItemById(container.DeductionPayrollCategory.LimitPayrollCategory.PayrollCategoryId);
			}
		}

		private IIntDeductionPayrollCategoryService GetDeductionPayrollCategoryService()
		{
			// The assignment inside ?? creates the service only on the first call and returns the
			// cached instance afterwards; the other three getters follow the same pattern.
			return _deductionPayrollCategoryService ?? (_deductionPayrollCategoryService = this.CreateService<IIntDeductionPayrollCategoryService>());
		}

		private IIntEmployeePayrollDetailsService GetEmployeePayrollDetailsService()
		{
			return _employeePayrollDetailsService ?? (_employeePayrollDetailsService = this.CreateService<IIntEmployeePayrollDetailsService>());
		}

		private IIntWagesPayrollCategoryService GetWagesPayrollCategoryService()
		{
			return _wagesPayrollCategoryService ?? (_wagesPayrollCategoryService = this.CreateService<IIntWagesPayrollCategoryService>());
		}

		private IIntWagesGroupPayrollCategoryService GetWagesGroupPayrollCategoryService()
		{
			return _wagesGroupPayrollCategoryService ?? (_wagesGroupPayrollCategoryService = this.CreateService<IIntWagesGroupPayrollCategoryService>());
		}

		/// <summary>
		/// Check that the container contains all required data for successful processing
		/// </summary>
		/// <param name="container"></param>
		protected override void PreValidateContainer(IDeductionPayrollCategoryContainer container)
		{
			if (container.DeductionPayrollCategory == null)
			{
				// Throws before processing starts; PerformProcessing repeats this null check but
				// returns an empty result instead of throwing.
				throw new ArgumentException("You must provide an deduction payroll category to process", "container");
			}
		}

		/// <summary>
		/// Perform the required business logic to persist the deduction payroll category container
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="context"></param>
		/// <param name="container">The container.</param>
		/// <param name="ignoreWarnings">The ignore warnings.</param>
		/// <returns></returns>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
			IValidationContext context, IDeductionPayrollCategoryContainer container, bool ignoreWarnings)
		{
			IDeductionPayrollCategory entity = container.DeductionPayrollCategory;
			if (entity == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}

			IEnumerable<IValidationResult> r = ValidateObject(container.DeductionPayrollCategory, session, context);
			// Errors always stop processing before anything is saved; warnings stop it only when
			// ignoreWarnings is false.
			if (r.Any(x => x.Severity == Severity.Error))
			{
				return r;
			}

			if (ignoreWarnings == false)
			{
				if (r.Any(x => x.Severity == Severity.Warning))
				{
					return r;
				}
			}

			IDeductionPayrollCategory newEntity;
			r = UpdateServiceObject<IIntDeductionPayrollCategoryService, IDeductionPayrollCategory>(entity, out newEntity);
			// The container takes the returned entity before the error check, so it is replaced
			// even when the save reported errors.
			container.DeductionPayrollCategory = newEntity;
			// if there was an error with saving, get out
			if (r.Any(x => x.Severity == Severity.Error))
			{
				return r;
			}

			// Employee links change only when both lists are non-null; if either is null, no links
			// are added or removed. The reference is built from the saved entity's Id, not the
			// submitted one.
			if (container.RemoveLinkedEmployees != null && container.AddLinkedEmployees != null)
			{
				// there are some employee links to save
				IIntEmployeePayrollDetailsService service = GetEmployeePayrollDetailsService();

				IBasicPayrollCategoryRef deductionRef =
					service.GetNewBasicPayrollCategoryRefVO(newEntity.Id, PayrollCategoryType.Deduction);
				service.UpdateEmployeesWithPayrollDetailLine(deductionRef, container.RemoveLinkedEmployees, container.AddLinkedEmployees);
			}
			// Only reached after a save without errors; every early return above leaves the
			// session unsubmitted. Any warnings from the update are still returned in r.
			session.SubmitChanges();

			return r;
		}
	}

	/// <summary>
	/// Class to hold deduction payroll category data access elements for container class
	/// </summary>
	[Serializable]
	public class DeductionPayrollCategoryContainer : IDeductionPayrollCategoryContainer
	{

		/// <summary>
		/// Replaced by the saved entity during PerformProcessing.
		/// </summary>
		public IDeductionPayrollCategory DeductionPayrollCategory { get; set; }
		/// <summary>
		/// Employee ids to unlink from and link to this deduction on save; both must be set for
		/// either to apply.
		/// </summary>
		public IList<int> RemoveLinkedEmployees { get; set; }
		public IList<int> AddLinkedEmployees { get; set; }

		/// <summary>
		/// Filled when the calculation basis type is Wages; the group field below is filled when it
		/// is WagesGroup.
		/// </summary>
		public IWagesPayrollCategory WagesPayrollCategory { get; set; }
		public IWagesGroupPayrollCategory WagesGroupPayrollCategory { get; set; }

		/// <summary>
		/// Same choice as above, driven by the limit reference's type.
		/// </summary>
		public IWagesPayrollCategory LimitPayrollCategory { get; set; }
		public IWagesGroupPayrollCategory LimitGroupPayrollCategory { get; set; }
		

		/// <summary>
		/// Filled during composite setup from the deduction service, together with
		/// AllAllowableExemptions.
		/// </summary>
		public IDeductionExemptPayrollCategoryRef NewDeductionExemptPayrollCategoryRef { get; set; }
		public IList<IDeductionExemptPayrollCategorySummary> AllAllowableExemptions { get; set; }
	}
}
