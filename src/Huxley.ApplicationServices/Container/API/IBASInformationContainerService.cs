/*
 * Business service for BAS information containers that adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBASInformationContainerService : IObjectContainerBusinessService<IBASInformationContainer>
    {
    }
}
