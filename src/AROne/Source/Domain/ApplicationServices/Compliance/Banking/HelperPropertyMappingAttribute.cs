/*
 * Marks a property with one string, fixed in the constructor and readable only through
 * DomainObjectTypeAndPropertyName, that names a domain-object type and property.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class HelperPropertyMappingAttribute : Attribute
    {
        private readonly string _domainObjectTypeAndPropertyName;

        public HelperPropertyMappingAttribute(string domainObjectTypeAndPropertyName)
        {
            _domainObjectTypeAndPropertyName = domainObjectTypeAndPropertyName;
        }

        public string DomainObjectTypeAndPropertyName
        {
            get { return _domainObjectTypeAndPropertyName; }
        }
    }
}
