using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The documents attached to a transaction, and the in-tray document it was recorded from.</summary>
    public interface IConveyLinkedDocumentsContainer
    {
        IEnumerable<IDocument> LinkedDocuments { get; set; }
        ILinkedDocument LinkedDocument { get; set; }
    }
}
