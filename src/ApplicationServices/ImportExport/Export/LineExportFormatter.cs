/*
 * Turns an entity into a single export record by reading each mapped property, in mapping order,
 * through the inherited GetProperty. Entity-specific formatters derive from it. The budget
 * formatter blanks most columns for header accounts, while the account, activity and activity slip
 * formatters add no behaviour.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Services.API.Core;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export
{
	public class LineExportFormatter<T> : ExportFormatterBase<T>
	{
        public LineExportFormatter(ISAPICompanyFile companyFile) : base(companyFile)
        {
        }

		/// <summary>
		/// Returns one record whose fields follow the order of the mappings, so field i belongs to
		/// the i-th mapping.
		/// </summary>
		public override IEnumerable<IRecord> GetEntity(T entity, IEnumerable<PropertyMapping> mappings)
		{
			IList<string> fieldValues = new List<string>();

			foreach(PropertyMapping mapping in mappings)
			{
				string propertyName = mapping.Property;
				fieldValues.Add(this.GetFieldValue(entity, propertyName));
			}

            return new IRecord[] { new Record(fieldValues) };
		}

        /// <summary>
        /// Override point for per-property values; the base version reads the property directly.
        /// </summary>
        protected virtual string GetFieldValue(T entity, string propertyName)
        {
            return this.GetProperty(entity, propertyName);
        }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    public class AccountBudgetExportFormatter : LineExportFormatter<IAccountBudgetDetails>
    {
        public AccountBudgetExportFormatter(ISAPICompanyFile companyFile) : base(companyFile)
        {
        }

        /// <summary>
        /// Builds one record in mapping order, just as the base does; the header rule is applied in
        /// GetFieldValue.
        /// </summary>
        public override IEnumerable<IRecord> GetEntity(IAccountBudgetDetails entity, IEnumerable<PropertyMapping> mappings)
        {
            IList<string> fieldValues = new List<string>();

            foreach (PropertyMapping mapping in mappings)
            {
                string propertyName = mapping.Property;
                fieldValues.Add(this.GetFieldValue(entity, propertyName));
            }

            return new IRecord[] { new Record(fieldValues) };
        }

        /// <summary>
        /// For header accounts only the account number and name are exported
        /// </summary>
        protected override string GetFieldValue(IAccountBudgetDetails entity, string propertyName)
        {
            // For a header account, any mapped property other than AccountNumber or AccountName
            // exports as an empty string. Non-header accounts export every property.
            if (entity.IsHeader               
                && propertyName != "AccountNumber"
                && propertyName != "AccountName"
                )
                return string.Empty;

            return GetProperty(entity, propertyName);
        }
    }

    public class AccountExportFormatter : LineExportFormatter<IAccountDetails>
    {
        public AccountExportFormatter(ISAPICompanyFile companyFile) : base(companyFile)
        {
        }
    }

    internal class ActivityExportFormatter : LineExportFormatter<IActivityDetail>
    {
        public ActivityExportFormatter(ISAPICompanyFile companyFile) : base(companyFile)
        {
        }
    }

    internal class ActivitySlipExportFormatter : LineExportFormatter<IActivitySlipDetail>
    {
        public ActivitySlipExportFormatter(ISAPICompanyFile companyFile) : base(companyFile)
        {
        }
    }
}
