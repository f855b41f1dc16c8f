/*
 * Result holder that carries one settable flag, IsPartner, from a partner check.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ICheckPartnerResult
    {
        bool IsPartner { get; set; }
    }
}
