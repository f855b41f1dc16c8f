/*
 * Fills a PDF viewer container with the URL of one document, resolving that URL from a document id
 * in one of three ways. Each public method gets the default composite from the base
 * GetCompositeObject, unwraps its PdfViewerContainer, stores the resolved string in FileUrl and
 * returns the container itself rather than the composite. One way runs the
 * InvokeGetIntrayDocumentUrl operation through RunNewStack.Execute. The other two ask a lazily
 * created attachment service for either a download URI or an original-file URI.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [RegisterProfiledType(typeof(IPdfViewerContainerService))]
  [EndpointContract(typeof(IPdfViewerContainerService))]
  public class PdfViewerContainerService
  : ObjectContainerBusinessServiceBase<PdfViewerContainer, VALNEVIK.Huxley.API.ApplicationServices.Container.IPdfViewerContainer>
  , IPdfViewerContainerService {
    /// <summary>
    /// Stays null until AttachmentService is first read, so a service used only on the RunNewStack
    /// path never creates it.
    /// </summary>
    private IAttachmentService _attachmentService;

    public PdfViewerContainerService(ICompanyFile cf)
    : base(cf) { }
    
    private IAttachmentService AttachmentService {
      get { return _attachmentService ?? (_attachmentService = CreateService<IAttachmentService>()); }
    }

    public VALNEVIK.Huxley.API.ApplicationServices.Container.IPdfViewerContainer GetCompositeObjectByDocumentIdViaBillFlow(string documentId) {
      var composite = GetCompositeObject();
      // A missing composite, or a container of another type below, ends the call with null before
      // any URL lookup runs.
      if (composite == null)
        return null;

      var container = composite.ObjectContainer as PdfViewerContainer;
      if (container == null)
        return null;

      var url = RunNewStack.Execute<string>("InvokeGetIntrayDocumentUrl", CompanyFile, documentId);

      container.FileUrl = url;

      return container;
    }

    public VALNEVIK.Huxley.API.ApplicationServices.Container.IPdfViewerContainer GetCompositeObjectByDocumentIdViaAlexandria(string documentId) {
      var composite = GetCompositeObject();
      if (composite == null)
        return null;

      var container = composite.ObjectContainer as PdfViewerContainer;
      if (container == null)
        return null;

      // The URI type goes in as the enum member's name string, such as "Download", not its numeric
      // value.
      var url = AttachmentService.GetUri(documentId, UriType.Download.ToString());

      container.FileUrl = url;

      return container;
    }

    public VALNEVIK.Huxley.API.ApplicationServices.Container.IPdfViewerContainer GetCompositeObjectByDocumentIdViaAlexandriaOriginal(string documentId) {
      var composite = GetCompositeObject();
      if (composite == null)
        return null;

      var container = composite.ObjectContainer as PdfViewerContainer;
      if (container == null)
        return null;

      var url = AttachmentService.GetOriginalFileUri(documentId);

      container.FileUrl = url;

      return container;
    }
  }
}
