

/*
 * Read-only BPay biller code and CRN, returned by IPopeyeService.GetBPayDetails.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    public interface IBPayDetails
    {
        string BillerCode { get; }
        string CRN { get; }
    }
}
