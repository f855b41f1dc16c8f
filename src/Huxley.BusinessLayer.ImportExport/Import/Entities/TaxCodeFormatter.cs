/*
 * Copies the mapped columns of an imported record onto a tax code entity. SetEntity reads the
 * first record, takes the field at each mapping's column and handles account, card, threshold and
 * GST flags itself. Any other property goes to the base SetProperty, and some fields apply only in
 * one compliance region.
 */
namespace VALNEVIK.Huxley.Services.ImportExport.Import.Entities
{
	using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
	using VALNEVIK.Huxley.API.Services.Entities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using IDataCache = VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.IDataCache;
using VALNEVIK.Huxley.API.Configuration;

	internal class TaxCodeFormatter : VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.LineImportFormatter<VALNEVIK.Huxley.API.Entities.ITaxCode>
	{
		public TaxCodeFormatter(IDataCache dataCache) : base(dataCache)
		{
		}

		public override ITaxCode SetEntity(ITaxCode entity, IEnumerable<VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile)
		{
			// Only the first record is read; any further records in data are ignored.
			var record = data.FirstOrDefault();

			foreach (var mapping in mappings)
			{
				#region Parse EntityType and Validation Type
				string value = record.Fields[mapping.ColumnNumber];
				switch (mapping.Property)
				{
					case "CodeType":
						entity.CodeType = ParseEnum(value, TaxCodeType.None);
						break;
					case "CollectedAccountId":
						int iCollectedAccountId = 0;
						// An empty or non-integer value clears the account link instead of keeping
						// the old one; "abc" sets it to null.
						if (!string.IsNullOrEmpty(value) && int.TryParse(value, out iCollectedAccountId))
							entity.CollectedAccountId = iCollectedAccountId;
						else
							entity.CollectedAccountId = null;
						break;
					case "PaidAccountId":
						int iPaidAccountId = 0;
						if (!String.IsNullOrEmpty(value) && int.TryParse(value, out iPaidAccountId))
							entity.PaidAccountId = iPaidAccountId;
						else
							entity.PaidAccountId = null;
						break;
					case "LinkedCardId":
						// An empty value leaves any existing linked card unchanged.
						if (value.Length == 0)
							break; //Just ignore if card number be empty

						var service = companyFile.Application.CreateService<ICardService>(companyFile);
						int linkedCardId = 0;
						if (int.TryParse(value, out linkedCardId))
						{
							// The card must exist in the company file; a non-integer id or unknown
							// card leaves LinkedCardId as it was.
							var card = service.GetItemById(linkedCardId);
							if (card != null)
							{
								entity.LinkedCardId = card.Id;
							}
						}
						break;
					case "Threshold":
						// Avoid unnecessary math calculation and take a better performance
						if (String.IsNullOrEmpty(value) || companyFile.ProductProfile.ComplianceRegion != ComplianceRegion.Australia)
							break;

						decimal decThreshold = 0;
						if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, null, out decThreshold))
							entity.Threshold = decThreshold;
						break;
					case "IncludeInGstReturn":
						if (companyFile.ProductProfile.ComplianceRegion != ComplianceRegion.NewZealand)
							break;

						// Only "Y", in any letter case, gives true; "N", empty or any other text
						// gives false.
						entity.IncludeInGstReturn = !String.IsNullOrEmpty(value) ? value.ToUpper() == "Y" : false;
						break;
					default:
						SetProperty(entity, mapping.Property, value);
						break;
				}
				#endregion

			}
			return entity;
		}
	}
}
