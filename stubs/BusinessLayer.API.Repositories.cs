// Stand-in for the business layer's repositories (VALNEVIK.Huxley.BusinessLayer.API.Repositories). The data access layer is not here:
// the repository factory hands out no repository.
namespace VALNEVIK.Huxley.BusinessLayer.API.Repositories
{
    public interface IRepositoryFactory
    {
        T GetRepository<T>();
    }

    public interface IItemRepository
    {
    }

    public class RepositoryFactory : IRepositoryFactory
    {
        public T GetRepository<T>()
        {
            return default(T);
        }
    }
}
