/*
 * Adds to the base Insert a factory that returns a new value for the custom list whose integer id
 * is given.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddCustomListValueService : IBaseEasyAddService<ICustomListValue>, IService
    {
        [OperationContract(Name = "GetNewItem(System.Int32,System.String)")]
        ICustomListValue GetNewItem(int customListId, string value);
    }
}
