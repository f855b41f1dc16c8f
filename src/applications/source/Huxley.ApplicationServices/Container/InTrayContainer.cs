/*
 * Serializable holder for in-tray documents plus two flags recording whether preparing the latest
 * documents or reading their metadata failed; InTrayContainerService fills it.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [Serializable]
  public class InTrayContainer
  : IInTrayContainer, IObjectContainer
  {
    ///<inheritdoc />
    public IList<IDocument> Documents { get; set; }

    ///<inheritdoc />
    public bool ErrorPreparingLatestDocuments { get; set; }

    ///<inheritdoc />
    public bool ErrorGettingDocumentMetadata { get; set; }
  }
}
