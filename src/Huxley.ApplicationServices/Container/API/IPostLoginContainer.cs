using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>What the client does right after a user signs in to the company file.</summary>
    public interface IPostLoginContainer : IObjectContainer
    {
        bool PromptAssignUserRoles { get; set; }
    }
}
