/*
 * Finding-transactions container service; it adds nothing to the inherited members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IFindTransactionsContainerService : IObjectContainerBusinessService<IFindTransactionsContainer>
    {
    }
}
