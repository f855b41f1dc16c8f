/*
 * Application service endpoint, registered for the AU AccountRight profile, with two operations:
 * emailing invoices and fetching upload credentials. Each one runs a string-named invoke through
 * RunNewStack against this service's company file.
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
	[EndpointContract(typeof(IEmailInvoiceContainerService))]
	[RegisterProfiledType(typeof(IEmailInvoiceContainerService), ProductCode.VALNEVIKAccountRight, ComplianceRegion.AU)]
	public class EmailInvoiceContainerService : ApplicationServiceBase, IEmailInvoiceContainerService
	{
		public EmailInvoiceContainerService(ICompanyFile cf) : base(cf) { }

		public IEmailInvoiceContainerResult EmailInvoice(IEmailInvoiceContainer container)
		{
			// A clone of the caller's container is passed on, not the original reference.
			var proxyContainer = (IEmailInvoiceContainer)ObjectCloner.CloneObject(container);

			return RunNewStack.Execute<EmailInvoiceContainerResult>("InvokeEmailInvoice", CompanyFile, proxyContainer, false);
		}

		public IFileUploadCredentialResult GetFileUploadCredential()
		{
			// Unlike EmailInvoice, this passes nothing beyond the company file, and the result
			// comes back as the interface type.
			return RunNewStack.Execute<IFileUploadCredentialResult>("InvokeGetFileUploadCredential", CompanyFile);
		}
	}
}
