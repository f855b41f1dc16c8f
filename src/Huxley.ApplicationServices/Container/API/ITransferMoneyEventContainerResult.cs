/*
 * Identifies a saved transfer money event by its nullable numeric id and its event id string.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITransferMoneyEventContainerResult
    {
        int? SavedTransferMoneyId { get; set; }
        string SavedTransferMoneyEventId { get; set; }
    }
}
