/*
 * Holds the local currency's name and code as strings beside a settable concrete List of
 * currencies.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICurrencyListContainer : IObjectContainer
    {
        string LocalCurrencyName { get; set; }
        string LocalCurrencyCode { get; set; }
        List<ICurrency> CurrencyList { get; set; }
    }
}
