/*
 * Service contract that builds a PDF viewer container for a document id. It can reach the document
 * three ways: through BillFlow, through Alexandria, or through Alexandria's original file.
 */
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IPdfViewerContainerService : IService
    {
        IPdfViewerContainer GetCompositeObjectByDocumentIdViaBillFlow(string documentId);

        IPdfViewerContainer GetCompositeObjectByDocumentIdViaAlexandria(string documentId);

        IPdfViewerContainer GetCompositeObjectByDocumentIdViaAlexandriaOriginal(string documentId);
    }
}
