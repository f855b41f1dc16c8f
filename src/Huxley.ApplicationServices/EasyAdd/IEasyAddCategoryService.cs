/*
 * Adds to the base Insert a factory that returns a new category from an identifier and a name.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddCategoryService : IBaseEasyAddService<ICategory>, IService
    {
        [OperationContract(Name = "GetNewItem(System.String,System.String)")]
        ICategory GetNewItem(string identifier, string name);
    }
}
