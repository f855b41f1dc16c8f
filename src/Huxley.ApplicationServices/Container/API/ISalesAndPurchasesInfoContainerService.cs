/*
 * Declares the sales and purchases info service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesAndPurchasesInfoContainerService : IObjectContainerBusinessService<ISalesAndPurchasesInfoContainer>
    {
    }
}
