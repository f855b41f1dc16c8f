// Stand-in for the new stack's in-tray service results (VALNEVIK.Huxley.Services.Entities.InTrayService): what the bridge hands back.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Services.Entities.InTrayService
{
    public class InTrayGetReturn
    {
        public IList<IDocument> Documents { get; set; }
        public bool ErrorPreparingLatestDocuments { get; set; }
        public bool ErrorGettingDocumentMetadata { get; set; }
    }

    public class InTrayDocumentsCountReturn
    {
        public int InTrayDocumentsCount { get; set; }
    }

    public class InTrayInsertReturn
    {
    }
}
