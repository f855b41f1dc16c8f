/*
 * WCF service contract with one operation, which checks and updates the PayDirect registration
 * status and returns it.
 */
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using System.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[ServiceContract]
	public interface IPayDirectOnlineContainerService : IService, IServiceBase
	{
        [OperationContract]
        PayDirectRegistrationStatus CheckAndUpdatePayDirectRegistrationStatus();
	}
}
