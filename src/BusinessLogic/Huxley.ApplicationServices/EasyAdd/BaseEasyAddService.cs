/*
 * Shared base for easy-add services. It holds the company file, lazily resolves one
 * business-object service of type TService, and offers insert and validation helpers built on that
 * service.
 */
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
	public abstract class BaseEasyAddService<TService, TEntity> : IBaseEasyAddService<TEntity>
		where TService : class, IBusinessObjectService<TEntity>
		where TEntity : class, IAggregateRoot
	{
		protected readonly ICompanyFile CompanyFile;
		private TService _serviceInstance;

		protected BaseEasyAddService(ICompanyFile companyFile)
		{
			CompanyFile = companyFile;
		}

		protected TEntityService GetService<TEntityService>() where TEntityService : IBusinessObjectServiceBase
		{
			return CompanyFile.Application.CreateService<TEntityService>(CompanyFile);
		}

		public TEntity Insert(TEntity entity)
		{
			return ServiceInstance.InsertItem(entity);
		}

		protected void ValidateEntity(TEntity entity)
		{
			var warningsAndErrors = ((IValidator)ServiceInstance).Validate(entity);
			// Only Fatal results stop the entity. Warnings and other severities are dropped, and
			// the exception carries just the fatal results.
			var errors = warningsAndErrors.Where(v => v.Severity == Severity.Fatal);
			if (errors.Any())
			{
				throw new HuxleyValidationException(errors);
			}
		}

		/// <summary>
		/// Resolved on first use and then reused for the life of this instance, so every helper and
		/// subclass works against the same service object.
		/// </summary>
		protected TService ServiceInstance => _serviceInstance ?? (_serviceInstance = GetService<TService>());

		#region IService Members (some implemented implicitly throught CompanyFile)

		public IApplication Application => CompanyFile.Application;
		ICompanyFile IService.CompanyFile => CompanyFile;

		#endregion
	}
}
