/*
 * Base for formatters that map imported text onto business entities of type T. Derived classes
 * supply the record format, turn raw rows into records and fill entities through the SetEntity
 * overloads, with the data cache given to the constructor exposed as Cache. SetProperty walks a
 * dotted property path by reflection and converts the text to the final property's type. ParseEnum
 * maps a number or a member name to an enum value, with a fallback default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers;
using ImportExportService = VALNEVIK.Huxley.API.Services.Helpers.ImportExportService;
using VALNEVIK.Huxley.ServiceModel;


namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
	public abstract class EntityFormatterBase<T> : IEntityFormatter<T> where T : class, IBusinessObject
	{
		public IDataCache Cache { get; private set; }

		public abstract ImportExportService.ImportExportRecordFormat RecordFormat { get; }

		protected EntityFormatterBase(IDataCache dataCache)
		{
			Cache = dataCache;
		}

		internal void SetProperty(T entity, string propertyName, string value)
		{
			// A null or empty value leaves the property untouched, so blank import fields never
			// overwrite existing data.
			if (String.IsNullOrEmpty(value)) return;

			PropertyInfo info = null;
			object setEntity = entity;

			// loop through potentially nested entities
			foreach (string propName in propertyName.Split('.'))
			{
				// on initial run perform property lookup to find type
				if (info == null)
				{
					// The first path segment is looked up on T, then on each interface T
					// implements, and the first match wins.
					info = typeof(T).GetProperty(propName,
						 BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					if (info == null)
					{
						// Search inside interfaces
						foreach (Type interfaceType in typeof(T).GetInterfaces())
						{
							info = interfaceType.GetProperty(propName,
								 BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

							// found the property on an interface stop searching
							if (info != null) break;
						}
					}
				}
				// on collection types grab first element of the list and get the next nested property
				// this only supports one level of a collection of entities at present
				else if (info.PropertyType.IsGenericType)
				{
					// For a generic property type, the value is read as an IList and the next
					// segment is resolved on its first element, so "Lines.Amount" sets Amount on
					// the first line only. An empty list leaves the target null, which the check
					// below reports.
					var list = (IList)info.GetValue(setEntity, null);
					setEntity = null;
					if (list.Count > 0)
					{
						setEntity = list[0];
						info = list[0].GetType().GetProperty(propName,
							  BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					}
				}
				// on nested object(s) get the current value and try to find the the next nested property
				else
				{
					// For any other property, its current value becomes the target and the next
					// segment is resolved on the declared property type, as in "Address.City".
					setEntity = info.GetValue(setEntity, null);
					info = info.PropertyType.GetProperty(propName,
						 BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				}
			}

			// This is reached when a segment matched no property or an intermediate value was
			// null.
			if (setEntity == null || info == null)
			{
				throw new HuxleyApplicationException(ExceptionCodes.ValidationInvalidPropertyValue,
					 "SetProperty: Invalid Property Name: " + propertyName + " for type: " + typeof(T));
			}

			Type propertyType = info.PropertyType;
			object val;

			try
			{
				if (propertyType == typeof(bool) || propertyType == typeof(bool?))
				{
					// Any text other than "N" in any case counts as true, so "n" gives false but
					// "No" and "0" give true.
					val = value.ToUpperInvariant() != "N";
				}
				else if (propertyType == typeof(int) || propertyType == typeof(int?))
				{
					// NumberStyles.Any with the current culture accepts separators, signs and
					// currency symbols, so "1,234" parses as 1234 in a culture that uses commas
					// for thousands.
					val = int.Parse(value, NumberStyles.Any);
				}
				else if (propertyType == typeof(decimal) || propertyType == typeof(decimal?))
				{
					val = decimal.Parse(value, NumberStyles.Any);
				}
				else if (propertyType == typeof(double) || propertyType == typeof(double?))
				{
					val = double.Parse(value, NumberStyles.Any);
				}
				else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
				{
					val = DateTime.Parse(value);
				}
				else if (propertyType.IsEnum)
				{
					val = Enum.Parse(propertyType, value);
				}
				else
				{
					val = Convert.ChangeType(value, propertyType);
				}

				// Read-only properties are skipped silently after a successful conversion.
				if (info.CanWrite)
				{
					info.SetValue(setEntity, val, null);
				}
			}
			catch (Exception)
			{
				// Every conversion failure surfaces as an invalid-property-value error naming the
				// property and its target type.
				throw new HuxleyApplicationException(ExceptionCodes.ValidationInvalidPropertyValue,
					"Casting failed: Invalid Property Name: " + info.Name + " for type: " + propertyType);
			}

		}

		protected static TE ParseEnum<TE>(string value, TE defaultValue)
		{
			var values = Enum.GetValues(typeof(TE));

			int valueAsInt;
			// Numeric text is matched against the members' integer values, so "2" returns the
			// member whose value is 2, if one is defined.
			if (Int32.TryParse(value, out valueAsInt))
			{
				foreach (var item in values)
				{
					if ((int)item == valueAsInt)
						return (TE)Enum.Parse(typeof(TE), value, true);
				}
			}
			else
			{
				foreach (var item in values)
				{
					// Names must match exactly after trimming, even though the Enum.Parse that
					// follows ignores case.
					if (item.ToString() == value.Trim())
						return (TE)Enum.Parse(typeof(TE), value.Trim(), true);
				}
			}

			// An undefined number or an unmatched name returns the caller's default.
			return defaultValue;
		}

		public abstract IEnumerable<IEnumerable<IRecord>> GetRowsToRecords(IEnumerable<IEnumerable<string>> rows);

		public abstract T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode);

		public abstract T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy);

		public abstract T SetEntity(T entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile);
	}
}
