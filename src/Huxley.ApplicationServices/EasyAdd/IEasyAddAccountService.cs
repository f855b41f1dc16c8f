/*
 * Adds two account operations to the base Insert. Both take a formatted account number and a name.
 * GetNewItem returns an account, and InsertNewAccount returns one under its own contract name.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddAccountService : IBaseEasyAddService<IAccount>, IService
    {
        /// <summary>
        /// Contract names must differ across the contract, since WCF rejects two operations sharing
        /// a name.
        /// </summary>
        [OperationContract(Name = "GetNewItem(System.String,System.String)")]
        IAccount GetNewItem(string formattedaAccountNumber, string accountName);

        [OperationContract(Name = "InsertNewAccount(System.String,System.String)")]
        IAccount InsertNewAccount(string formattedaAccountNumber, string accountName);
    }
}
