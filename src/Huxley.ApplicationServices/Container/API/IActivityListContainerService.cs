/*
 * Business service for activity list containers that adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivityListContainerService : IObjectContainerBusinessService<IActivityListContainer>
    {
    }
}
