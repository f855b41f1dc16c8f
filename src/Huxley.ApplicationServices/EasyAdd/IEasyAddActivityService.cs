/*
 * Adds to the base Insert a factory that returns a new activity from an identifier and a name
 * string.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddActivityService : IBaseEasyAddService<IActivity>, IService
    {
        [OperationContract(Name = "GetNewItem(System.String,System.String)")]
        IActivity GetNewItem(string identifier, string name);
    }
}
