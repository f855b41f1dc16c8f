/*
 * Fills a tax code from one or more import records. It forces the code to the inclusive type,
 * gathers the Children column of every record into the code's Children list, and passes every
 * other mapped column to SetProperty. The two shorter SetEntity overloads both call the
 * five-argument one with a null company file.
 */
using System.Collections.Generic;
using System.Globalization;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	internal class ConsolidatedTaxCodeFormatter : MultilineImportFormatter<ITaxCode>
	{
		public ConsolidatedTaxCodeFormatter(IDataCache dataCache) : base(dataCache)
		{
		}

		public override ITaxCode SetEntity( ITaxCode entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode,
			VALNEVIK.Huxley.API.Core.ICompanyFile companyFile)
		{
			// only the inclusive tax code can be consolidated
			entity.CodeType = TaxCodeType.InclusiveTaxCode;

			// Every mapping is applied to every record, so Children grows by one entry for each
			// non-empty cell across all rows. For example, Children cells "3", "" and "7" add 3
			// and 7.
			foreach (var record in data)
			{
				foreach (var mapping in mappings)
				{
					var columnVal = record.Fields[ mapping.ColumnNumber];

					if (mapping.Property == "Children")
					{
						if (!string.IsNullOrEmpty( columnVal))
						{
							// int.Parse with NumberStyles.Any and a null provider reads the text
							// using the current culture. Non-numeric text throws FormatException
							// out of SetEntity.
							entity.Children.Add(int.Parse(columnVal, NumberStyles.Any, null));
						}
						continue;
					}
					SetProperty( entity, mapping.Property, columnVal);
				}
			}

			return entity;
		}

		public override ITaxCode SetEntity( ITaxCode entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode)
		{
			return SetEntity(entity, data, mappings, mode, (VALNEVIK.Huxley.API.Core.ICompanyFile)null);
		}

		public override ITaxCode SetEntity( ITaxCode entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
		{
			// The identifyBy argument is not used, so this overload behaves exactly like the
			// four-argument one.
			return SetEntity(entity, data, mappings, mode, (VALNEVIK.Huxley.API.Core.ICompanyFile)null);
		}
	}
}
