/*
 * Container service for the sent email log, registered for the AO product code in the NonOverseas
 * compliance region and exposed through the ISentEmailLogContainerService endpoint contract. It
 * reads the log by handing the company file and the caller's container to the ARLiveBridge
 * new-stack executor, and keeps no state beyond the company file passed to its constructor.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledTypeAttribute(typeof(ISentEmailLogContainerService), ProductCode.AO, ComplianceRegion.NonOverseas)]
    [EndpointContract(typeof(ISentEmailLogContainerService))]
    public class SentEmailLogContainerService : ObjectContainerBusinessServiceBase<SentEmailLogContainer, ISentEmailLogContainer>, ISentEmailLogContainerService
    {
        public SentEmailLogContainerService(ICompanyFile cf)
            : base(cf)
        { }

        public IList<ISentEmailLogProjection> GetSentEmailLog(ISentEmailLogContainer container)
        {
            // The operation is named only by the string "InvokeGetSentEmailLog", so renaming the
            // target on the bridge side breaks this call with no compile error.
            return Services.ARLiveBridge.RunNewStack.Execute<IList<ISentEmailLogProjection>>("InvokeGetSentEmailLog", CompanyFile, container);
        }

        protected override IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> PerformProcessing(IDataContext session, VALNEVIK.Huxley.Services.API.Validation.IValidationContext context, ISentEmailLogContainer container, bool ignoreWarnings)
        {
            return null;
        }
    }
}
