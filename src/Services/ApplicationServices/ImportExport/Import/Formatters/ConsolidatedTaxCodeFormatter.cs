/*
 * Builds one tax code from a run of consecutive import records. GetNextRecord gathers the run and
 * stops at the end of the data, at a missing or empty record, or at a row whose fields are all
 * blank. SetEntity then applies every mapping from every record, in order, onto the same entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;

namespace VALNEVIK.Huxley.Services.ImportExport.Import.Entities
{
	/// <summary>
	/// This is the formatter for the legacy import tax codes csv file, where a tax code spans several records holding its children Ids
	/// </summary>
	internal class ConsolidatedTaxCodeFormatter : EntityFormatterBase<ITaxCode>
	{
		public ConsolidatedTaxCodeFormatter(IDataCache dataCache) : base(dataCache) { }

		public override IEnumerable<IRecord> GetNextRecord(IImportData data)
		{
			List<IRecord> records = new List<IRecord>();
            while (!data.EndOfData)
            {
                IRecord record = data.GetNextRecord();

                if (record == null || record.Count <= 0)
                {
                    break;
                }

                // A blank row ends the group and is consumed without being kept. With rows A, A2,
                // blank, B, the first call returns A and A2, and the next call returns B.
                if (record.Fields.Any((x) => !String.IsNullOrEmpty(x)))
                {
                    records.Add(record);
                }
                else
                {
                    break;
                }
            }
			return records;
		}

		public override ITaxCode SetEntity(ITaxCode entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings,
			DuplicateCheckMode mode, VALNEVIK.Huxley.API.Core.ICompanyFile companyFile)
		{
			// Manually set the code type to be "ITCType.Tax" which will effectively convert Consolidated ITCType into a Normal ITC
			entity.CodeType = TaxCodeType.Tax;
			foreach (IRecord record in data)
			{
				foreach (PropertyMapping mapping in mappings)
				{
					// Each mapping reads its column from every record, so a plain property set by
					// a later record overwrites the value set by an earlier one.
					string value = record.Fields[mapping.ColumnNumber];
					switch (mapping.Property)
					{
						case "Children":
							{
								if (!String.IsNullOrEmpty(value))
								{
									// Children accumulate across records, one Id per non-blank
									// cell. Int32.Parse throws on text that is not a number.
									entity.Children.Add(Int32.Parse(value, System.Globalization.NumberStyles.Any));
								}
							}
							break;
						default:
							{
								SetProperty(entity, mapping.Property, value);
							}
							break;
					}
				}
			}
			return entity;
		}


		/// <summary>
		/// These overloads fall through to the main SetEntity with a null company file.
		/// </summary>
		public override ITaxCode SetEntity(ITaxCode entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode)
		{
			return SetEntity(entity, data, mappings, mode, null);
		}

		public override ITaxCode SetEntity(ITaxCode entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
		{
			return SetEntity(entity, data, mappings, mode);
		}
	}
}
