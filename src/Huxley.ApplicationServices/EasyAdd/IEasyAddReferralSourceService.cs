/*
 * A WCF service contract with no members of its own; its operations come from its base interface
 * over IReferralSource.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IEasyAddReferralSourceService : IBaseEasyAddSalePurchaseInformationService<IReferralSource>, IService
    {
    }
}
