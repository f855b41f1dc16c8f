/*
 * Declares the post-login service as the generic container service for IPostLoginContainer, with
 * no business members added.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPostLoginContainerService : IObjectContainerService<IPostLoginContainer>
    {
    }
}
