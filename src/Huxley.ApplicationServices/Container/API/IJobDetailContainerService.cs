/*
 * Standard container service for job details, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IJobDetailContainerService : IObjectContainerBusinessService<IJobDetailContainer>
    {
    }
}
