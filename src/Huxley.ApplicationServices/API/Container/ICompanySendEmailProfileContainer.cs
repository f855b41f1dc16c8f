/*
 * Object container that pairs the company preferences with default invoice form values. The values
 * are held as string key-value pairs, so a key may repeat.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ICompanySendEmailProfileContainer : IObjectContainer
    {
        IIntCompanyPreferences CompanyPreferences { get; set; }
        IEnumerable<KeyValuePair<string, string>> DefaultInvoiceFormValues { get; set; }
    }
}
