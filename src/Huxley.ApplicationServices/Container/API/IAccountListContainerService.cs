/*
 * Exposes account list containers through the generic container service and adds no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAccountListContainerService : IObjectContainerService<IAccountListContainer>
    {
    }
}
