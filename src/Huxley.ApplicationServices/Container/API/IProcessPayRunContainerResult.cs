/*
 * Declares an empty result type with no members of its own.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessPayRunContainerResult
    {
    }
}
