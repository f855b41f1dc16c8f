/*
 * Application service endpoint, registered for the AU AccountRight profile, that hands an email
 * container to a string-named operation run through RunNewStack and returns that operation's
 * result.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using System.ServiceModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.ContainerServices;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Utilities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[EndpointContract(typeof(IEmailContainerService))]
	[RegisterProfiledType(typeof(IEmailContainerService), ProductCode.VALNEVIKAccountRight, ComplianceRegion.AU)]
	public class EmailContainerService : ApplicationServiceBase, IEmailContainerService
	{
		public EmailContainerService(ICompanyFile cf) : base(cf) { }

		public IEmailContainerResult SendEmail(IEmailContainer container)
		{
			// The operation receives a copy made by ObjectCloner, not the caller's own container
			// object.
			var containerCopy = (IEmailContainer)ObjectCloner.CloneObject(container);

			// The operation is picked by its string name, and the company file comes from the base
			// class.
			return RunNewStack.Execute<EmailContainerResult>("InvokeSendEmail", CompanyFile, containerCopy, false);
		}
	}
}
