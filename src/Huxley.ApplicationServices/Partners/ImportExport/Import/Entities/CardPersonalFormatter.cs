using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// Fills a personal card from the first imported record.
	/// </summary>
	internal class CardPersonalFormatter : LineImportFormatter<ICard>
	{
		private ISAPICompanyFile companyFile;

		internal CardPersonalFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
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
			var record = data.FirstOrDefault();

			var helper = new CardFormatterHelper(this.companyFile, entity);
			foreach (var mapping in mappings)
			{
				// Each mapping reads its field by ColumnNumber from that first record only.
				string value = record.Fields[mapping.ColumnNumber];
				// Properties the helper does not handle fall back to the generic SetProperty.
				if (!helper.SetPropertyValue(mapping.Property, value))
				{
					this.SetProperty(entity, mapping.Property, value);
				}
			}
			// Must run after every mapping is applied so that PropertyValueName is complete.
			helper.UpdateEntityValues();

			// set IsIndividual and name or comany name
			this.mtdInitCardInfo(entity, helper.PropertyValueName);

			return entity;
		}

		/// <summary>
		/// Initializes Card Information.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="EntityName">The Name.</param>
		private void mtdInitCardInfo(ICard entity, string EntityName)
		{
			// A non-blank Name2 makes the card an individual with the trimmed name in Name;
			// otherwise it becomes a company. An empty name leaves IsIndividual as it was.
			if (!string.IsNullOrEmpty(EntityName))
			{
				if (entity.Name2.Trim().Length > 0)
				{
					entity.IsIndividual = true;
					entity.Name = EntityName.Trim();
				}
				else
				{
					entity.IsIndividual = false;
					entity.CompanyName = EntityName.Trim();
				}
			}
		}
	}
}
