/*
 * Offers composite objects for unlinked documents, a two-call document upload, metadata lookups,
 * linking and unlinking documents, the in tray's unique email address, deletion and a document
 * count. Document ids are strings in the lookups and in deletion but a Guid in
 * InsertLinkedDocument.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The in tray: documents received for the company file, and their links to transactions.</summary>
    public interface IInTrayContainerService : IObjectContainerBusinessService<IInTrayContainer>
    {
        ICompositeObject<IInTrayContainer> GetCompositeObjectForUnlinkedDocuments(IEnumerable<IObjectSetVersion> objectSetVersions);
        /// <summary>
        /// Returns upload info; the matching End call takes a key and file name and returns an
        /// IDocument.
        /// </summary>
        IInTrayDocumentUploadToS3Info BeginInTrayS3DocumentUpload();
        IDocument EndInTrayS3DocumentUpload(string key, string filename);
        IDocument GetDocumentMetadata(string documentId);
        IEnumerable<IDocument> GetDocumentMetadata(IEnumerable<string> documentIds);
        ILinkedDocument GetLinkedDocumentByEventLifecycleUid(Guid eventLifecycleUid);
        string GetUniqueEmailAddress();
        string RegenerateUniqueEmailAddress();
        void InsertLinkedDocument(Guid documentId);
        IEnumerable<IValidationResult> LinkDocument(ILinkedDocument documentToLink);
        IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument documentToUnlink);
        void DeleteDocument(string documentId);
        int GetInTrayDocumentsCount();
    }
}
