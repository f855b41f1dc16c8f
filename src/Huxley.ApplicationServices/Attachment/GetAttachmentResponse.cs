using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Attachment
{
    /// <summary>The documents attached to a record, and whether reading them failed.</summary>
    public class GetAttachmentResponse : IGetAttachmentResponse
    {
        public IList<IDocument> Documents { get; set; } = new List<IDocument>();

        public bool ErrorGettingDocument { get; set; }
    }
}
