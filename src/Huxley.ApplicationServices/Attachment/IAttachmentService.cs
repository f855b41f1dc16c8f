/*
 * Defines the attachment service contract. Documents are uploaded against an
 * AttachmentRelationship and listed by relationship. They are addressed by id for URIs, deletion
 * and re-linking, and counted for a relationship key and a list of ids.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Attachment
{
    [ServiceContract]
    public interface IAttachmentService : IService, IValidator
    {
        /// <summary>
        /// Each operation sets an explicit contract name built from its signature, so the exposed
        /// name stays fixed when the C# method is renamed.
        /// </summary>
        [OperationContract(Name = "UploadDocument(System.String, System.String, System.String, AttachmentRelationship)")]
        IAttachmentUploadInfo UploadDocument(string fileName, string contentType, string fileContent, AttachmentRelationship attachmentRelationship);

        [OperationContract(Name = "Documents(AttachmentRelationship)")]
        GetAttachmentResponse Documents(AttachmentRelationship attachmentRelationship);

        /// <summary>
        /// uriType is passed as plain text rather than as an enum value.
        /// </summary>
        [OperationContract(Name = "GetUri(System.String, System.String)")]
        string GetUri(string documentId, string uriType);

        /// <summary>
        /// Published under the contract name GetFileUri, not the method name, so remote callers
        /// match on that string.
        /// </summary>
        [OperationContract(Name = "GetFileUri(System.String)")]
        string GetOriginalFileUri(string documentId);

        [OperationContract(Name = "DeleteDocument(System.String)")]
        bool DeleteDocument(string documentId);

        [OperationContract(Name = "GetCount(System.String List<System.String>)")]
        Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds);

        [OperationContract(Name = "UpdateRelationship(System.String, AttachmentRelationship)")]
        bool UpdateRelationship(string documentId, AttachmentRelationship newAttachmentRelationship);
    }
}
