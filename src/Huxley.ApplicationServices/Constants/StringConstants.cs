namespace VALNEVIK.Huxley.ApplicationServices.Constants
{
    /// <summary>Strings this layer writes into entities and files.</summary>
    public static class StringConstants
    {
        public const string Empty = "";
    }
}
