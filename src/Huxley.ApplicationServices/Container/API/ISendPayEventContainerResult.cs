/*
 * Reports only whether sending the pay event succeeded.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISendPayEventContainerResult
    {
        bool IsSuccess { get; }
    }
}
