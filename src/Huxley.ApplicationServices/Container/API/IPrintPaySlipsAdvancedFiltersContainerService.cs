/*
 * Declares the advanced filters service for pay slips as a process service with no members of its
 * own.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintPaySlipsAdvancedFiltersContainerService : IObjectContainerProcessService<IPrintPaySlipsAdvancedFiltersContainer>
    {
    }
}
