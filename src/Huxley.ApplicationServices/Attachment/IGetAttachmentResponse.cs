/*
 * Exposes a list of documents through a get-only property.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Attachment
{
    public interface IGetAttachmentResponse
    {
        IList<IDocument> Documents { get; }
    }
}
