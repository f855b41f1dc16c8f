using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>Where and how to reach the e-invoicing access point (APP).</summary>
    public interface IEInvoiceBaseContainer
    {
        string APPEinvoiceApiUrlBase { get; set; }

        X509Certificate2 ClientCertificate { get; set; }

        IEnumerable<string> TrustedAPPThumbprints { get; set; }
    }
}
