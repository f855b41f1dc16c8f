/*
 * Adds to the base Insert a factory that returns a new job from an identifier and a name.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddJobService : IBaseEasyAddService<IJob>, IService
    {
        [OperationContract(Name = "GetNewItem(System.String,System.String)")]
        IJob GetNewItem(string identifier, string name);
    }
}
