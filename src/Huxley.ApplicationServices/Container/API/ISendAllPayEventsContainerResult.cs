/*
 * Reports only whether sending all pay events succeeded.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISendAllPayEventsContainerResult
    {
        bool IsSuccess { get; }
    }
}
