/*
 * Adds to the base Insert a factory that returns a new superannuation fund from a single name
 * string.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddSuperannuationFundService : IBaseEasyAddService<ISuperannuationFund>, IService
    {
        [OperationContract(Name = "GetNewItem(System.String)")]
        ISuperannuationFund GetNewItem(string name);
    }
}
