/*
 * Marker interface with no members, used as the element type of
 * IEmailInvoiceContainer.EmailInvoiceDetails.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmailDetails
    {
    }
}
