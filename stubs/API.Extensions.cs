// Stand-in for the product's API model (VALNEVIK.Huxley.API.Extensions).
using System;
using System.ComponentModel;
using System.Reflection;

namespace VALNEVIK.Huxley.API.Extensions
{
    public static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return description == null ? value.ToString() : description.Description;
        }
    }
}
