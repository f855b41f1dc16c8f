/*
 * Container business service for the superannuation fund list container; it adds no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISuperannuationFundListContainerService : IObjectContainerBusinessService<ISuperannuationFundListContainer>
    {
    }
}
