/*
 * Fetches the data used to offer online payment for a document identified by its id.
 * GetPayBillOnlineData wraps the document id in a PayBillOnlineDataContainer. It passes that
 * container with the company file to a named operation through RunNewStack.Execute and returns the
 * result typed as the API's IPayBillOnlineData. PayBillOnlineData is a plain implementation of
 * that interface holding a label, a URL and message text.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using System.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using System;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPurchaseEventContainerService))]
    [EndpointContract(typeof(IPurchaseEventContainerService))]
    public class PurchaseEventContainerService : ObjectContainerBusinessServiceBase<PurchaseEventContainer, IPurchaseEventContainer>, IPurchaseEventContainerService
    {
        public PurchaseEventContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

#pragma warning disable 618
        public VALNEVIK.Huxley.API.ApplicationServices.Container.IPayBillOnlineData GetPayBillOnlineData(string documentId)
        {
            // documentId is passed through without checks, so a null id reaches the named
            // operation as it is.
            var container = new PayBillOnlineDataContainer { DocumentId = documentId };
            return RunNewStack.Execute<VALNEVIK.Huxley.API.ApplicationServices.Container.IPayBillOnlineData>("InvokeGetPayBillOnlineData", CompanyFile, container);
        }
#pragma warning restore 618
    }

    [Serializable]
    public class PayBillOnlineDataContainer  : IPayBillOnlineDataContainer
    {
        public string DocumentId { get; set; }
    }

    public class PayBillOnlineData : VALNEVIK.Huxley.API.ApplicationServices.Container.IPayBillOnlineData
    {
        public string Label { get; set; }
        public string Url { get; set; }
        public string MessageContent { get; set; }
        public string MessageTitle { get; set; }
    }
}
