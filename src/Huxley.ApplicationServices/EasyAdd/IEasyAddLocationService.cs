/*
 * Adds to the base Insert a factory that returns a new location from an identifier and a name.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddLocationService : IBaseEasyAddService<ILocation>, IService
    {
        [OperationContract(Name = "GetNewItem(System.String,System.String)")]
        ILocation GetNewItem(string identifier, string name);
    }
}
