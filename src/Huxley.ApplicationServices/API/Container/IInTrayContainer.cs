using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>The documents of the In Tray (attachments), and whether reading them failed.</summary>
    public interface IInTrayContainer : IObjectContainer
    {
        IList<IDocument> Documents { get; set; }

        bool ErrorPreparingLatestDocuments { get; set; }

        bool ErrorGettingDocumentMetadata { get; set; }
    }
}
