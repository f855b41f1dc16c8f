/*
 * A serializable data holder that carries a company's preferences together with a list of
 * name/value pairs for default invoice forms between service calls.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CompanySendEmailProfileContainer : ICompanySendEmailProfileContainer
    {
        public IIntCompanyPreferences CompanyPreferences { get; set; }

        public IEnumerable<KeyValuePair<string, string>> DefaultInvoiceFormValues { get; set; }
    }
}
