/*
 * Container for one superannuation fund being edited, with its products, electronic service
 * addresses and an authentication token. FailedToLoadSuperProducts is set apart from the product
 * list, so an empty list and a failed load can be told apart.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISuperannuationFundContainer : IObjectContainer
    {
        ISuperannuationFund SuperannuationFund { get; set; }
        IEnumerable<ISuperannuationProduct> SuperannuationProducts { get; set; }
        bool FailedToLoadSuperProducts { get; set; }
        IEnumerable<IElectronicServiceAddress> ElectronicServiceAddresses { get; set; }
        string AuthenticationToken { get; set; }
    }
}
