using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The In Tray screen: uploads, lists and deletes the documents attached to the company file's records.</summary>
    public interface IAttachmentContainerService : IObjectContainerBusinessService<IInTrayContainer>
    {
        IAttachmentUploadInfo UploadDocument(string fileName, string contentType, string fileContent, AttachmentRelationship attachmentRelationship);

        ICompositeObject<IInTrayContainer> Documents(IEnumerable<IObjectSetVersion> objectSetVersions, AttachmentRelationship attachmentRelationship);

        bool DeleteDocument(string documentId);
    }
}
