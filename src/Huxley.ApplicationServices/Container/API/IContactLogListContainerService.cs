/*
 * Uses the plain container service for contact log lists unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IContactLogListContainerService : IObjectContainerService<IContactLogListContainer>
    {
    }
}
