// Stand-in for the product's API utilities (VALNEVIK.Huxley.API.Utilities.Extensions): reading a property of an entity by its name.
using System.Linq;

namespace VALNEVIK.Huxley.API.Utilities.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>The value of the named (dotted for nested) property, looked up on the object's type and the interfaces it implements.</summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            foreach (var name in propertyName.Split('.'))
            {
                if (obj == null)
                {
                    return null;
                }
                var type = obj.GetType();
                var property = type.GetProperty(name) ?? type.GetInterfaces().Select(t => t.GetProperty(name)).FirstOrDefault(p => p != null);
                obj = property == null ? null : property.GetValue(obj, null);
            }
            return obj;
        }
    }
}
