/*
 * Declares the sale quote service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISaleQuoteContainerService : IObjectContainerBusinessService<ISaleQuoteContainer>
    {
    }
}
