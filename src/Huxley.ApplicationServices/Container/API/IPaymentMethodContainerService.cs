/*
 * Declares the payment method service, which adds nothing to the generic business service for
 * IPaymentMethodContainer.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPaymentMethodContainerService : IObjectContainerBusinessService<IPaymentMethodContainer>
    {
    }
}
