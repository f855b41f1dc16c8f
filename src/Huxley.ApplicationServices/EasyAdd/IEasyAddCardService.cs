/*
 * Adds card factories to the base Insert. Four typed factories each take a name and an individual
 * flag and return a customer, supplier, employee or personal card. One untyped factory takes two
 * strings.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddCardService : IBaseEasyAddService<ICard>, IService
    {
        /// <summary>
        /// Each typed factory has its own contract name; WCF rejects two operations with the same
        /// name in one contract.
        /// </summary>
        [OperationContract(Name = "GetNewCustomer(System.String,System.Boolean)")]
        ICustomer GetNewCustomer(string name, bool isIndividual);

        [OperationContract(Name = "GetNewSupplier(System.String,System.Boolean)")]
        ISupplier GetNewSupplier(string name, bool isIndividual);

        [OperationContract(Name = "GetNewEmployee(System.String,System.Boolean)")]
        IEmployee GetNewEmployee(string name, bool isIndividual);

        [OperationContract(Name = "GetNewPersonal(System.String,System.Boolean)")]
        IPersonal GetNewPersonal(string name, bool isIndividual);

        /// <summary>
        /// The untyped form returns the base card type rather than a specific kind.
        /// </summary>
        [OperationContract(Name = "GetNewItem(System.String,System.String)")]
        ICard GetNewItem(string customernumber, string cusotmername);
    }
}
