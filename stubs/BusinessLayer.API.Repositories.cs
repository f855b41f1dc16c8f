// Stand-in for the business layer's repositories (VALNEVIK.Huxley.BusinessLayer.API.Repositories). The data access layer is not here:
// the repository factory hands out no repository.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.API.Repositories
{
    public interface IRepositoryFactory
    {
        T GetRepository<T>();
    }

    public interface IItemRepository
    {
        bool ItemExists(IUnitOfWork unitOfWork, int itemId);
        bool HasPurchaseTransactionsByItem(IUnitOfWork unitOfWork, int itemId);
        bool HasSaleTransactionsByItem(IUnitOfWork unitOfWork, int itemId);
    }

    public class RepositoryFactory : IRepositoryFactory
    {
        public T GetRepository<T>()
        {
            return default(T);
        }
    }
}
