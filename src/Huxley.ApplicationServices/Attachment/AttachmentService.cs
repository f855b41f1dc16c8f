/*
 * Each document operation is passed to RunNewStack.Execute together with a method name string such
 * as "InvokeUploadDocument", with the company file first and the caller's arguments after it in
 * their order. The name strings and argument order therefore have to match what Execute looks up.
 * Results come back typed by the generic argument and are returned as they are, with no checks
 * here. The four validation members never contact the online stack and return empty sequences, so
 * callers get no validation results or rules from this service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Attachment
{
    /// <summary>
    /// The documents attached to the company file's records (the In Tray). They are kept online: each call is handed to the
    /// online stack, as the other online services of this layer do.
    /// </summary>
    [RegisterProfiledType(typeof(IAttachmentService))]
    public class AttachmentService : ApplicationServiceBase, IAttachmentService
    {
        /// <summary>
        /// Hands the company file to the base class, which exposes it as CompanyFile for every
        /// forwarded call.
        /// </summary>
        public AttachmentService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Sends the file name, content type, the content itself as a string, and the relationship
        /// tying the document to a record. The upload info is whatever Execute returns.
        /// </summary>
        public IAttachmentUploadInfo UploadDocument(string fileName, string contentType, string fileContent, AttachmentRelationship attachmentRelationship)
        {
            return RunNewStack.Execute<IAttachmentUploadInfo>("InvokeUploadDocument", CompanyFile, fileName, contentType, fileContent, attachmentRelationship);
        }

        /// <summary>
        /// Returns the documents for one relationship as a GetAttachmentResponse, whose
        /// ErrorGettingDocument flag reports a failed read.
        /// </summary>
        public GetAttachmentResponse Documents(AttachmentRelationship attachmentRelationship)
        {
            return RunNewStack.Execute<GetAttachmentResponse>("InvokeDocuments", CompanyFile, attachmentRelationship);
        }

        /// <summary>
        /// uriType selects which URI of the document is wanted. Both strings are passed on without
        /// any check here.
        /// </summary>
        public string GetUri(string documentId, string uriType)
        {
            return RunNewStack.Execute<string>("InvokeGetUri", CompanyFile, documentId, uriType);
        }

        /// <summary>
        /// Like GetUri but for the document's original file, so it takes no URI type.
        /// </summary>
        public string GetOriginalFileUri(string documentId)
        {
            return RunNewStack.Execute<string>("InvokeGetOriginalFileUri", CompanyFile, documentId);
        }

        /// <summary>
        /// The bool result comes straight from Execute, with nothing checked or thrown here.
        /// </summary>
        public bool DeleteDocument(string documentId)
        {
            return RunNewStack.Execute<bool>("InvokeDeleteDocument", CompanyFile, documentId);
        }

        /// <summary>
        /// Returns counts as ints keyed by string, for the given relationship ids under
        /// relationshipKey.
        /// </summary>
        public Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds)
        {
            return RunNewStack.Execute<Dictionary<string, int>>("InvokeGetCount", CompanyFile, relationshipKey, relationshipIds);
        }

        /// <summary>
        /// Moves a document to a new relationship; the bool result is Execute's answer.
        /// </summary>
        public bool UpdateRelationship(string documentId, AttachmentRelationship newAttachmentRelationship)
        {
            return RunNewStack.Execute<bool>("InvokeUpdateRelationship", CompanyFile, documentId, newAttachmentRelationship);
        }

        /// <summary>
        /// Never reads entity, so any input, null included, gets an empty sequence.
        /// </summary>
        public IEnumerable<IValidationResult> Validate(object entity)
        {
            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Returns an empty sequence for any entity and property name.
        /// </summary>
        public IEnumerable<IValidationResult> Validate(object entity, string propertyName)
        {
            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Returns an empty sequence for any entity and any set of property names.
        /// </summary>
        public IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames)
        {
            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Reports no business rules, whatever type is asked about.
        /// </summary>
        public IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type rulesForType)
        {
            return Enumerable.Empty<IBusinessRuleDescriptor>();
        }

        /// <summary>The documents of a record as the In Tray shows them.</summary>
        public class AttachmentGetReturn
        {
            public IList<IDocument> Documents { get; set; }

            public bool ErrorGettingDocumentMetadata { get; set; }
        }
    }
}
