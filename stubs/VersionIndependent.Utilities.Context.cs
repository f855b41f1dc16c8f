// Stand-in for the product's process context (VALNEVIK.Huxley.VersionIndependent.Utilities.Context): this layer runs as the service
// process, not inside the desktop client.
namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Context
{
    public static class ApplicationContext
    {
        public static bool IsClientProcess
        {
            get { return false; }
        }
    }
}
