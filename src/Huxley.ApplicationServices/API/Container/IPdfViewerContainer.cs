using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>The document the PDF viewer shows, by its address.</summary>
    public interface IPdfViewerContainer : IObjectContainer
    {
        string FileUrl { get; set; }
    }
}
