/*
 * Adds one call that takes a category id and returns a bool.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICategoryContainerService : IObjectContainerBusinessService<ICategoryContainer>
    {
        bool IsCategoryExists(int categoryId);
    }
}
