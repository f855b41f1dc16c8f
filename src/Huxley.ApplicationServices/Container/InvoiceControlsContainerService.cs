/*
 * Builds the invoice controls container for the current company file by running the
 * "InvokeGetInvoiceControls" operation through RunNewStack and wrapping what it returns. The
 * service keeps no state beyond the company file handed to the base class. It is registered both
 * for its endpoint contract and as a profiled type.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[EndpointContract(typeof(IInvoiceControlsContainerService))]
[RegisterProfiledType(typeof(IInvoiceControlsContainerService), ProductCode.Sage50UK, ComplianceRegion.Sage50UK)]
public class InvoiceControlsContainerService : ApplicationServiceBase, IInvoiceControlsContainerService
{
    public InvoiceControlsContainerService(ICompanyFile cf)
        : base(cf)
    {
    }

    public IInvoiceControlsContainer GetInvoiceControlsContainer()
    {
        // The company file is the only argument in the object array, and the call is typed to
        // expect an IInvoiceControlsResult back.
        var invoiceControlsResult = RunNewStack.Execute<IInvoiceControlsResult>("InvokeGetInvoiceControls",
            new object[] { CompanyFile });

        // A null result still yields a container, built with the parameterless constructor, so
        // callers never receive null from this method.
        return invoiceControlsResult == null
            ? new InvoiceControlsContainer()
            : new InvoiceControlsContainer(invoiceControlsResult);
    }
}
