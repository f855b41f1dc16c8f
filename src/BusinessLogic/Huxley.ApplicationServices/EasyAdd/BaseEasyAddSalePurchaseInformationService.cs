/*
 * Base for easy-add services that build a new entity from one string. GetNewItem takes a fresh
 * item from the entity's service and lets the subclass's SetEntity write the string into it. It
 * then validates the item, throwing on fatal results.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
	public abstract class BaseEasyAddSalePurchaseInformationService<TService, TEntity> : BaseEasyAddService<TService, TEntity>, IBaseEasyAddSalePurchaseInformationService<TEntity>
		where TService : class, IBusinessObjectService<TEntity>
		where TEntity : class, IAggregateRoot
	{
		protected BaseEasyAddSalePurchaseInformationService(ICompanyFile companyFile) : base(companyFile) { }

		/// <summary>
		/// Receives the description passed to GetNewItem as its identifier argument.
		/// </summary>
		protected abstract void SetEntity(TEntity entity, string identifier);

		public TEntity GetNewItem(string description)
		{
			var entity = CreateDefaultEntity(description);
			ValidateEntity(entity);
			return entity;
		}

		private TEntity CreateDefaultEntity(string identifier)
		{
			var entity = ServiceInstance.GetNewItem();
			SetEntity(entity, identifier);
			return entity;
		}
	}
}
