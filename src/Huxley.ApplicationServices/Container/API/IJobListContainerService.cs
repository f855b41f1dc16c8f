/*
 * Read-only container service for the job list, with no process calls.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IJobListContainerService : IObjectContainerService<IJobListContainer>
    {
    }
}
