// Stand-in for the product's context utilities (VALNEVIK.Huxley.Utilities.Context): whether an entity id is one the store has not given yet.

namespace VALNEVIK.Huxley.Utilities.Context
{
    public static class IdExtensions
    {
        public static bool IsNew(this int id)
        {
            return id <= 0;
        }

        public static bool IsNew(this int? id)
        {
            return !id.HasValue || id.Value.IsNew();
        }
    }
}
