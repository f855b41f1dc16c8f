using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Gathers what a BAS link export for a reporting month and form needs.</summary>
    public interface IBASLinkContainerService : IObjectContainerService<IBASLinkContainer>
    {
        IBASLinkContainer GetRequiredData(IBASLinkOptions options, int formId);
    }
}
