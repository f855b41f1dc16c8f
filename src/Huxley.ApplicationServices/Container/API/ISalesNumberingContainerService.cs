/*
 * Declares the sales numbering service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesNumberingContainerService : IObjectContainerBusinessService<ISalesNumberingContainer>
    {
    }
}
