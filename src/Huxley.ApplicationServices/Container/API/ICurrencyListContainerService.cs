/*
 * Uses the generic business service for currency lists unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICurrencyListContainerService : IObjectContainerBusinessService<ICurrencyListContainer>
    {
    }
}
