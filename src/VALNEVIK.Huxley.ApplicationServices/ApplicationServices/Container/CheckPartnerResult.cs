/*
 * Carries a single flag telling whether the checked party is a partner.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class CheckPartnerResult : ICheckPartnerResult
    {
        public bool IsPartner { get; set; }
    }
}
