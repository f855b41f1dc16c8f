/*
 * Fills a supplier card from the first record of an import, then gives New Zealand and Canadian
 * company files a default buying tax code. Each mapped column goes first to a CardFormatterHelper
 * built with an internal card service, falling back to SetProperty when the helper leaves it.
 * UpdateEntityValues then applies the helper's collected values before the name is placed.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	internal class CardSupplierFormatter : LineImportFormatter<ICard>
	{
		private ISAPICompanyFile companyFile;

		internal CardSupplierFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
			: base(dataCache)
		{
			this.companyFile = companyFile;
		}

		/// <summary>
		/// Sets the card entity.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="data">The data.</param>
		/// <param name="mappings">The mappings.</param>
		/// <param name="mode">The mode.</param>
		/// <param name="identifyBy">The identify by.</param>
		/// <returns></returns>
		public override ICard SetEntity(ICard entity, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IdentifyBy identifyBy)
		{
			// Only the first record is read; the others are ignored.
			var record = data.FirstOrDefault();
			var cardService = this.companyFile.Application.CreateService<ICardService>(this.companyFile) as IIntCardService;
			var helper = new CardFormatterHelper(this.companyFile, entity, cardService);
			foreach (var mapping in mappings)
			{
				string value = record.Fields[mapping.ColumnNumber];
				if (!helper.SetPropertyValue(mapping.Property, value))
				{
					this.SetProperty(entity, mapping.Property, value);
				}
			}
			helper.UpdateEntityValues();


			// set IsIndividual and name or comany name
			this.mtdInitCardInfo(entity, helper.PropertyValueName);

            // Only NZ (code GST) and CA (code S) get a default; in other regions defaultTaxCode
            // stays null, and both tax codes are left as mapped.
            TaxCodeHelper taxCodeHelper = new TaxCodeHelper(this.Cache.GetItemMap<ITaxCode>());
            ITaxCode defaultTaxCode = null;
            // set default tax code for NZ and Canada
            if (companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ)
            {
                defaultTaxCode = taxCodeHelper.GetTaxCodeByCode("GST");
            }
            else if (companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.CA)
            {
                defaultTaxCode = taxCodeHelper.GetTaxCodeByCode("S");
            }

            // The entity is treated as an ISupplier; its buying tax code and freight tax code each
            // get the default only while IsNew() holds for that id.
            ISupplierBuyingDetails supplierBuyingDetails = (entity as ISupplier).BuyingDetails;

            if (supplierBuyingDetails.TaxCodeId.IsNew() && defaultTaxCode != null)
            {
                supplierBuyingDetails.TaxCodeId = defaultTaxCode.Id;
            }

            if (supplierBuyingDetails.FreightTaxCodeId.IsNew() && defaultTaxCode != null)
            {
                supplierBuyingDetails.FreightTaxCodeId = defaultTaxCode.Id;
            }
			return entity;
		}

		/// <summary>
		/// Initializes Card Information.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="EntityName">The Name.</param>
		private void mtdInitCardInfo(ICard entity, string EntityName)
		{
			if (!string.IsNullOrEmpty(EntityName))
			{
				// A non-blank Name2 means an individual, with the name in Name; otherwise the name
				// becomes the company name. Here the name is stored untrimmed, unlike in the
				// personal formatter.
				if (entity.Name2.Trim().Length > 0)
				{
					entity.IsIndividual = true;
					entity.Name = EntityName;
				}
				else
				{
					entity.IsIndividual = false;
					entity.CompanyName = EntityName;
				}
			}
		}
	}
}
