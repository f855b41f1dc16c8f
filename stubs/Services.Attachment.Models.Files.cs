// Stand-in for the online document store's file models (VALNEVIK.Huxley.Services.Attachment.Models.Files): the kinds of file it keeps.
namespace VALNEVIK.Huxley.Services.Attachment.Models.Files
{
    public enum FileType
    {
    }
}
