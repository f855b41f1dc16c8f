/*
 * Names three URI kinds, valued 0 to 2 in declaration order.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Attachment
{
    public enum UriType
    {
        Thumbnail,
        Download,
        Pdf
    }
}
