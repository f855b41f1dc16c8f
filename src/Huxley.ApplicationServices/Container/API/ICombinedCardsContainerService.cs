/*
 * Uses the generic business service for combined-card containers unchanged, with no added members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICombinedCardsContainerService : IObjectContainerBusinessService<ICombinedCardsContainer>
    {
    }
}
