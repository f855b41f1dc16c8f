/*
 * Declares the recurring transactions list service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRecurringTransactionsContainerService : IObjectContainerService<IRecurringTransactionsContainer>
    {
    }
}
