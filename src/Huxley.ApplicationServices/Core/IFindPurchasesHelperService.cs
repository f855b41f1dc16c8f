/*
 * The contract of a service that returns the purchases list as IFindPurchasesHelperObject entries.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    public interface IFindPurchasesHelperService : IService
    {
        List<IFindPurchasesHelperObject> GetAllPurchasesList();
    }
}
