
/*
 * Reads the current user's view mode as a string, and sets it from a view mode container.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IViewModeContainerService : IObjectContainerBusinessService<IViewModeContainer>
    {
        string GetCurrentUserViewMode();
        
        void SetCurrentUserViewMode(IViewModeContainer viewModeContainer);
    }
}
