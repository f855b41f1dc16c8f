using System;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>The business to register with the e-invoicing access point, and its registration path.</summary>
    public interface IEInvoiceRegistrationContainer : IEInvoiceBaseContainer
    {
        string APPEinvoiceRegistrationApiUrlPath { get; set; }

        Guid BusinessFileGuid { get; set; }

        string BusinessName { get; set; }

        string Abn { get; set; }

        string Nzbn { get; set; }

        string CountryCode { get; set; }

        Location Location { get; set; }
    }
}
