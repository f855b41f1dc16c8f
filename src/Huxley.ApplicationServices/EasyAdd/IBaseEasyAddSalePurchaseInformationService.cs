/*
 * Adds to the base insert contract a factory that builds a new entity from one identifier string,
 * marked local-only.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [LocalOnlyServiceInterface]
    public interface IBaseEasyAddSalePurchaseInformationService<TEntity> : IBaseEasyAddService<TEntity>, IService where TEntity : class, IAggregateRoot
    {
        TEntity GetNewItem(string identifier);
    }
}
