/*
 * Declares the quote container service, which adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseQuoteContainerService : IObjectContainerBusinessService<IPurchaseQuoteContainer>
    {
    }
}
