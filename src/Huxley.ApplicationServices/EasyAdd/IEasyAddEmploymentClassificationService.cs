/*
 * Adds to the base Insert a factory that returns a new employment classification from a single
 * name string.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddEmploymentClassificationService : IBaseEasyAddService<IEmploymentClassification>, IService
    {
        [OperationContract(Name = "GetNewItem(System.String)")]
        IEmploymentClassification GetNewItem(string name);
    }
}
