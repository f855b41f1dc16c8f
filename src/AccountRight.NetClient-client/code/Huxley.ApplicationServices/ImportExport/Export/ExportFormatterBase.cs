using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export
{
    using API.Services.CompanyFile.ImportExport;
    using Services.API.Core;

    /// <summary>
    /// Provides formatting support for import/export with CompanyFile Service layer.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    public abstract class ExportFormatterBase<T> : IExportFormatter<T>
    {
        private readonly ISAPICompanyFile _companyFile;
        
        /// <summary>
        /// Converts an aggregate object into list of records - with empty records representing a 1-to-1 or 1-to-many
        /// relationship with its parent entity. Every record has the same number of list elements/fields in the list.
        /// </summary>
        public abstract IEnumerable<IRecord> GetEntity(T entity, IEnumerable<PropertyMapping> mappings);

        protected ExportFormatterBase(ISAPICompanyFile companyFile)
        {
            if (companyFile == null)
            {
                throw new ArgumentNullException("companyFile");
            }

            _companyFile = companyFile;
        }
        
        /// <summary>
        /// From a property name (could includes dot from nested properties), this function
        /// will retrieve the value of the property
        /// 
        /// It only supports simple value property (string, date, number)
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns></returns>
        protected string GetProperty(T entity, string propertyName)
        {
            // RemoveEmptyEntries drops stray dots, so "Address..City" yields two segments. An
            // empty name yields none, which leaves propertyInfo null and ends in the exception
            // below.
            string[] propertyNames = propertyName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            PropertyInfo propertyInfo = null;
            object currentValue = entity;
            Type currentType = typeof(T);

            for (int i = 0; i < propertyNames.Length; i++)
            {
                if (i == propertyNames.Length - 1)
                {
                    // NonPublic is included so that internal and private properties of T can be
                    // exported as well as public ones.
                    propertyInfo = currentType.GetProperty(propertyNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (propertyInfo == null)
                    {
                        break;
                    }

                    currentType = propertyInfo.PropertyType;
                }
            }

            if (propertyInfo == null)
            {
                throw new HuxleyApplicationException(ExceptionCodes.InvalidPropertyOrColumn,
                                                     "GetProperty: Invalid Property Name: " + propertyName + " for type: " + typeof(T), new object[0]);
            }

            string value;
            // The format is picked from the declared property type, not the runtime value. A bool?
            // property falls through to the general branch and gives "True" or "False" rather than
            // Y or N.
            if (currentType == typeof(bool))
            {
                value = (bool)propertyInfo.GetValue(currentValue, null) ? "Y" : "N";
            }
            else if (currentType == typeof(decimal))
            {
                // The "C" format follows the current culture, so the currency symbol and
                // separators vary with the machine's regional settings.
                value = ((decimal)propertyInfo.GetValue(currentValue, null)).ToString("C");
            }
            else if (currentType == typeof(DateTime))
            {
                var date = (DateTime)propertyInfo.GetValue(currentValue, null);
                // Uses the current culture's default date and time pattern.
                value = date.ToString();
            }
            else if (currentType == typeof(DateTime?))
            {
                var date = (DateTime?)propertyInfo.GetValue(currentValue, null);
                value = date.HasValue ? date.Value.ToString() : string.Empty;
            }
            else
            {
                var retrievedValue = propertyInfo.GetValue(currentValue, null);
                // Null values export as an empty string instead of throwing.
                value = retrievedValue == null ? string.Empty : retrievedValue.ToString();
            }

            return value;
        }
    }
}
