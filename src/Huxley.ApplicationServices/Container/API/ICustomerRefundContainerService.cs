/*
 * Uses the generic business service for refund containers unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICustomerRefundContainerService : IObjectContainerBusinessService<ICustomerRefundContainer>
    {
    }
}
