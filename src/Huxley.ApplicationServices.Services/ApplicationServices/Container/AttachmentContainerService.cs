/*
 * Uploads, lists and deletes attached documents through the attachment service. Listing also wraps
 * the documents in the in-tray container. Setup adds company and user preferences after the base
 * setup. Processing returns no results and persists nothing.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IAttachmentContainerService), ProductCode.Everything, ComplianceRegion.All)]
    [EndpointContract(typeof(IAttachmentContainerService))]
    public class AttachmentContainerService : ObjectContainerBusinessServiceBase<InTrayContainer, IInTrayContainer>, IAttachmentContainerService
    {
        private IAttachmentService _attachmentService;

        public AttachmentContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Creates the attachment service on first use and reuses it for later calls on this
        /// instance.
        /// </summary>
        private IAttachmentService AttachmentService => _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>());

        protected override void SetupCompositeObject(CompositeObjectBase<InTrayContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);
            SetUserPreferences(composite);
        }

        /// <summary>
        /// Passes the upload straight to the attachment service without building a composite.
        /// </summary>
        public IAttachmentUploadInfo UploadDocument(string fileName, string contentType, string fileContent, AttachmentRelationship attachmentRelationship)
        {
            return AttachmentService.UploadDocument(fileName, contentType, fileContent, attachmentRelationship);
        }

        /// <summary>
        /// Returns null when there is no composite or its container is not an InTrayContainer.
        /// Otherwise the documents and the metadata error flag from the attachment service are
        /// copied onto the container.
        /// </summary>
        public ICompositeObject<IInTrayContainer> Documents(IEnumerable<IObjectSetVersion> objectSetVersions, AttachmentRelationship attachmentRelationship)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            var container = compositeObject?.ObjectContainer as InTrayContainer;
            if (container == null)
            {
                return null;
            }

            var attachmentGetReturn = Documents(attachmentRelationship);

            if (attachmentGetReturn == null) return compositeObject;

            container.Documents = attachmentGetReturn.Documents;
            container.ErrorGettingDocumentMetadata = attachmentGetReturn.ErrorGettingDocumentMetadata;

            return compositeObject;
        }

        /// <summary>
        /// Copies the service's ErrorGettingDocument value into the ErrorGettingDocumentMetadata
        /// field of a new AttachmentGetReturn, which is the shape the public Documents method
        /// reads.
        /// </summary>
        private AttachmentService.AttachmentGetReturn Documents(AttachmentRelationship attachmentRelationship)
        {
            var allDocuments = AttachmentService.Documents(attachmentRelationship);

            return new AttachmentService.AttachmentGetReturn
            {
                Documents = allDocuments.Documents,
                ErrorGettingDocumentMetadata = allDocuments.ErrorGettingDocument
            };
        }

        /// <summary>
        /// Passes the delete straight to the attachment service and returns its result.
        /// </summary>
        public bool DeleteDocument(string documentId)
        {
            return AttachmentService.DeleteDocument(documentId);
        }

        /// <summary>
        /// Returns an empty result so that saving this container makes no change.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IInTrayContainer container, bool ignoreWarnings)
        {
            return Enumerable.Empty<IValidationResult>();
        }
    }
}
