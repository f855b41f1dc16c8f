/*
 * Registration outcome: a success flag and a context string returned with it.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ISendEInvoiceRegistrationResult
    {
        string Context { get; set; }

        bool IsSuccessful { get; set; }
    }
}
