// Stand-in for the product's attributes (VALNEVIK.Huxley.Utilities.Attributes): the mark that names the entity property a helper object's property is filled from.
using System;

namespace VALNEVIK.Huxley.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MapPropertyFromAttribute : Attribute
    {
        public MapPropertyFromAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
}
