/*
 * Pairs an external id with the business event id recorded for it.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface INZEmployeePaymentEventResult
    {
        int ExternalId { get; set; }
        int BusinessEventId { get; set; }
    }
}
