using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  /// <summary>
  /// FileUrl is set by the PdfViewerContainerService methods after the composite is fetched.
  /// </summary>
  [Serializable]
  public class PdfViewerContainer
  : IPdfViewerContainer, IObjectContainer
  {
    /// <summary>
    /// Gets or Sets the URL of the file being viewed
    /// </summary>
    public string FileUrl { get; set; }
  }
}
