// Stand-in for the new stack's dynamic types (VALNEVIK.ARLive.Dynamic).
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.ARLive.Dynamic
{
    public static class ARLiveDynamicType<T>
    {
        public static T NewInstance()
        {
            return GenericEntity.Create<T>();
        }
    }
}
