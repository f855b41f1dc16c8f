/*
 * Serves the container used to link an existing payment to a linked document; it is registered for
 * the default product and region and exposed as an endpoint. Composite setup adds company and user
 * preferences and linked-document lookup values after the base setup. GetPaymentEvents rebuilds
 * the composite from object set versions, then stores payment events fetched through RunNewStack
 * on its container. LinkDocument sends the document through RunNewStack and reports success only
 * when no validation results come back.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Core.Framework;
using VALNEVIK.Huxley.ApplicationServices.ValidationValidators;
using VALNEVIK.Huxley.API.ApplicationServices.Container.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Handles container(s) for link existing payment to linked document
    /// </summary>
    [RegisterProfiledType(typeof(ILinkExistingPaymentContainerService), ProductCode.Default, ComplianceRegion.Default)]
    [EndpointContract(typeof(ILinkExistingPaymentContainerService))]
    public class LinkExistingPaymentContainerService
        : ObjectContainerBusinessServiceBase<LinkExistingPaymentContainer, ILinkExistingPaymentContainer>,
        ILinkExistingPaymentContainerService
    {
        public LinkExistingPaymentContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Sets up the composite object, the container and data
        /// </summary>       
        protected override void SetupCompositeObject(CompositeObjectBase<LinkExistingPaymentContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetCompanyPreferences(composite);
            SetUserPreferences(composite);
            SetLookupValues(composite, SetType.LinkedDocument);
        }

        /// <summary>
        /// Returns null when no composite or no container of the expected type is produced. When
        /// the lookup returns null, the composite is returned with PaymentEvents left as it was.
        /// </summary>
        public ICompositeObject<ILinkExistingPaymentContainer> GetPaymentEvents(IEnumerable<IObjectSetVersion> objectSetVersions, IGetPaymentEventsFilter filter)
        {
            var companies = GetCompositeObject(objectSetVersions);
            var container = companies?.ObjectContainer as LinkExistingPaymentContainer;
            if (container == null)
                return null;

            var results = GetPaymentEventsInNewStack(CompanyFile, filter);
            if (results == null)
                return companies;

            container.PaymentEvents = results.PaymentEvents;

            return companies;
        }

        public bool LinkDocument(ILinkedDocument document)
        {
            var results = RunNewStack.Execute<LinkedDocumentProcessResponse>(
                nameof(RunNewStack.InvokeUpdateLinkedDocument),
                CompanyFile,
                new LinkedDocumentContainer() { LinkedDocument = document },
                true
            );
            // Any validation result at all counts as failure, whatever its severity.
            var hasErrors = results.ValidationResults.Any();
            return !hasErrors;
        }

        /// <summary>
        /// Response shape that the payment-event lookup result is read into.
        /// </summary>
        public class GetPaymentEventsResponse
        {
            public IList<IPaymentEventProjection> PaymentEvents;
        }

        /// <summary>
        /// Calls the payment-event lookup by method name through RunNewStack with the company file
        /// and filter. A null result is handled by GetPaymentEvents.
        /// </summary>
        private static GetPaymentEventsResponse GetPaymentEventsInNewStack(ICompanyFile companyFile, IGetPaymentEventsFilter filter)
        {
            return RunNewStack.Execute<GetPaymentEventsResponse>(
                nameof(RunNewStack.InvokeGetPaymentEvents),
                companyFile,
                filter
            );
        }
    }
}
