using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>A document to link to (or unlink from) a transaction.</summary>
    public interface ILinkedDocumentContainer
    {
        ILinkedDocument LinkedDocument { get; set; }
        bool Unlinking { get; set; }
    }
}
