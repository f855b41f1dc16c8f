/*
 * Builds appendix data for one sale from its event id, the form template name and the invoice uid.
 */
using System;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.FormAppendix
{
    public interface IFormAppendixDataService : IService
    {
        IFormAppendixData CreateAppendixData(int saleEventId, string templateName, Guid invoiceUid);
    }
}
