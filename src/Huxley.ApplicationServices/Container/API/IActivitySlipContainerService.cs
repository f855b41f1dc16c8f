/*
 * Business service for activity slip containers that adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivitySlipContainerService : IObjectContainerBusinessService<IActivitySlipContainer>
    {
    }
}
