/*
 * Loads and saves a single category. By-id setup fetches the category from ICategoryService.
 * Processing sends a new category to the separate stack when configuration enables it. Otherwise
 * it validates locally, stops on errors or on warnings that are not ignored, updates the category
 * through the category entity service and submits the session.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using System.Collections.Generic;
using System.Linq;
using Services = VALNEVIK.Huxley.Services;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[BusinessLayer.Framework.Core.RegisterProfiledType(typeof (ICategoryContainerService), ProductCode.InfoHub, ComplianceRegion.Australia)]
	[ServiceModel.EndpointContract(typeof (ICategoryContainerService))]
	public class CategoryContainerService : ObjectContainerBusinessServiceBase
	        <CategoryContainer, ICategoryContainer>, ICategoryContainerService
	{
		public CategoryContainerService(Huxley.API.Core.ICompanyFile cf) : base(cf)
		{
		}

		/// <summary>
		/// A new service instance is created on every call; nothing is cached here.
		/// </summary>
		private ICategoryService GetCategoryService()
		{
			return CreateService<ICategoryService>();
		}

		protected override void PreValidateContainer(ICategoryContainer container)
		{
			if (container.Category == null)
			{
				throw new System.ArgumentException("You must provide an CategoryContainer to process", "container");
			}
		}

		/// <summary>
		/// Setups the container to be returned back to the client
		/// </summary>
		protected override void SetupContainerObjectById(CategoryContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);
			var service = GetCategoryService();
			container.Category = service.GetItemById(id);
		}


		#region IObjectContainerProcessService implementation

		/// <summary>
		/// Attempts to save the container specified within a transaction.
		/// </summary>
		/// <param name="session">Data to operate on.</param>
		/// <param name="context">Validation context.</param>
		/// <param name="container">The container to process</param>
		/// <param name="ignoreWarnings">True to ignore warnings.</param>
		/// <returns>The result of the save operation</returns>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, Services.API.Validation.IValidationContext context, ICategoryContainer container, bool ignoreWarnings)
		{
			if (container.Category == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}

			// The new stack is used only when the configuration flag is on and the category is
			// new. Existing categories always take the local path below.
			if (CanRunNewStack(container))
			{
				// The category is cloned, and the container is pointed at the clone before the
				// handoff. The cast throws if the category does not implement ISAPICategory.
				var clonedCategory = ((Services.API.Entities.ISAPICategory) container.Category).Clone();
				container.Category = (ICategory) clonedCategory;
				var result = RunInNewStack(CompanyFile, container, ignoreWarnings);
				// A null return from the new stack is treated as a failure, not as an empty
				// result.
				if (result == null)
					throw new System.InvalidOperationException("Category container service returned no value");
				// In this branch the local session is never submitted.
				return result.ValidationResults;
			}
			var validationResult = ValidateObject(container.Category, session, context);

			if (validationResult.Any(x => x.Severity == Severity.Error))
			{
				return validationResult;
			}

			if (ignoreWarnings == false)
			{
				if (validationResult.Any(x => x.Severity == Severity.Warning))
				{
					return validationResult;
				}
			}
			ICategory updatedEntity;
			// The update results replace the validation results, so warnings from validation are
			// not returned once the update has run.
			validationResult = UpdateServiceObject<Services.API.EntityServices.ISAPICategoryService, ICategory>(container.Category, out updatedEntity);
			if (validationResult.Any(x => x.Severity == Severity.Error))
			{
				return validationResult;
			}
			// The session is submitted only when the update reported no errors.
			session.SubmitChanges();
			return validationResult;
		}
		#endregion

		public bool IsCategoryExists(int categoryId)
		{
			var categoryService = GetCategoryService();
			return categoryService.ItemExists(categoryId);
		}

		/// <summary>
		/// Runs the operation named "InvokeCategoryProcess" through RunNewStack.Execute, passing
		/// the company file, the container and the warning flag.
		/// </summary>
		public static Services.Entities.CategoryService.CategoryDetailProcessReturn RunInNewStack(Huxley.API.Core.ICompanyFile companyFile, ICategoryContainer container, bool ignoreWarnings)
		{
			return Services.ARLiveBridge.RunNewStack.Execute<Services.Entities.CategoryService.CategoryDetailProcessReturn>("InvokeCategoryProcess", companyFile, container, ignoreWarnings);
		}

		private bool CanRunNewStack(ICategoryContainer container)
		{
			var canRunNewStack = CompanyFile.Application.ConfigurationSettings.RunNewStack;
			return canRunNewStack && container.Category.IsNew;
		}
	}
}
