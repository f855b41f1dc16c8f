/*
 * Exports activities as text lines and turns raw stored values into the export's own notation.
 * Each activity becomes one record through ActivityExportFormatter. FormatProperties then replaces
 * account and tax code ids with their identifiers, writes flags as "X" or blank, writes rate codes
 * as letters and reformats the rate. The non-hourly and non-chargeable flags are collected during
 * the column loop, so the Use Rate column is cleared only after every column has been seen,
 * whatever the mapping order.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    [RegisterProfiledType(typeof(IActivityExportService), ProductCode.Unknown, ComplianceRegion.Unknown)]
    [EndpointContract(typeof(IActivityExportService))]
	public class ActivityExportService : ExportService<IActivityDetail, IActivityPresentationExportService>, IActivityExportService
	{
		/// <summary>
		/// Each constant is matched against PropertyMapping.Property. It must equal an exportable
		/// label accepted by VerifyPropertyMappings, or its case below can never be reached.
		/// </summary>
		private const string PROPERTY_USE_DESC_ONSALE = "UseDescriptionOnSales";
		private const string PROPERTY_NON_HOURLY = "UnitType";
		private const string PROPERTY_NON_CHARGEABLE = "Chargeable";
		private const string PROPERTY_USE_RATE = "RateToUse";
		private const string PROPERTY_ACTIVITY_RATE = "Rate";
		private const string PROPERTY_INCOME_ACCOUNT = "IncomeAccountId";
		private const string PROPERTY_TAXCODE = "SoldTaxCodeId";
		/// <summary>
		/// This constant is mapped to IsVisible, and the value is written inverted.
		/// </summary>
		private const string PROPERTY_INACTIVE_ACTIVITY = "IsVisible";
		private const string PROPERTY_DESCRIPTION = "Description";

		public ActivityExportService(ICompanyFile cf) : base(cf)
		{

		}

        protected override IExportFormatter<IActivityDetail> GetFormatter(object[] parameters)
        {
			return new ActivityExportFormatter(CompanyFile);
        }

		protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
			IRecord record = records.FirstOrDefault();
			
			string description = string.Empty;
			string notHourly = string.Empty;
            string notChargable = string.Empty;
			// Holds the Use Rate column's position so the column can be cleared after the loop; -1
			// means the column was not mapped.
			int  rateIndex = -1;
			foreach (PropertyMapping mapping in mappings)
			{
				string value = record.Fields[mapping.ColumnNumber];
				string propertyName = mapping.Property;
				switch (propertyName)
				{
					case PROPERTY_INCOME_ACCOUNT:
						if (String.IsNullOrEmpty(value))
							break;
						// The lookup's Convert.ToInt32 throws on a non-numeric id, and an id with
						// no matching account becomes an empty field.
						record.Fields[mapping.ColumnNumber] = this.GetAccountById(value);
						break;

					case PROPERTY_TAXCODE:
						if (String.IsNullOrEmpty(value))
							break;
						record.Fields[mapping.ColumnNumber] = this.GetTaxCodeById(value);
						break;

					case PROPERTY_ACTIVITY_RATE:
						if (string.IsNullOrEmpty(value))
						{
							record.Fields[mapping.ColumnNumber] = string.Empty;
							break;
						}
						// The value is parsed with NumberStyles.Any and re-rendered with group
						// separators and four decimals in the current culture. For example,
						// "1234.5" becomes "1,234.5000" under en-US. A zero rate is then blanked.
						record.Fields[mapping.ColumnNumber] = decimal.Parse(value, System.Globalization.NumberStyles.Any).ToString("##,###,###,##0.0000");
						if (record.Fields[mapping.ColumnNumber] == "0.0000")
							record.Fields[mapping.ColumnNumber] = string.Empty;
						break;

					case PROPERTY_NON_CHARGEABLE:
						// Any value other than "Y", including null, counts as non-chargeable and
						// is marked "X".
						if (value == "Y")
							record.Fields[mapping.ColumnNumber] = string.Empty;
						else
						{
							record.Fields[mapping.ColumnNumber] = "X";
                            notChargable = "X";
                        }
                        break;
					
					case PROPERTY_USE_DESC_ONSALE:
						if (value == "Y")
							record.Fields[mapping.ColumnNumber] = "X";
						else
							record.Fields[mapping.ColumnNumber] = string.Empty;
						break;
					
					case PROPERTY_NON_HOURLY:
						// Unit type "0" is flagged as non-hourly; every other value leaves the
						// column blank.
						if (value == "0")
						{
							record.Fields[mapping.ColumnNumber] = "X";
							notHourly = "X";
						}
						else
							record.Fields[mapping.ColumnNumber] = string.Empty;
						break;

					case PROPERTY_USE_RATE:
						// The position is recorded whatever the value, so the final step can find
						// this column.
						rateIndex = mapping.ColumnNumber;
						// "0", "1" and "2" map to "E", "C" and "A"; any other value, including
						// null, blanks the column.
						switch (value)
						{
							case "0":
								record.Fields[mapping.ColumnNumber] = "E";
								break;
							case "1":
								record.Fields[mapping.ColumnNumber] = "C";
								break;
							case "2":
								record.Fields[mapping.ColumnNumber] = "A";
								break;
							default:
								record.Fields[mapping.ColumnNumber] = string.Empty;
								break;
						}
						break;

					case PROPERTY_INACTIVE_ACTIVITY:
						// The visibility flag is inverted: "Y" is written as "N", and any other
						// value is written as "Y".
						if (value == "Y")
							record.Fields[mapping.ColumnNumber] = "N";
						else
							record.Fields[mapping.ColumnNumber] = "Y";
						break;

					case PROPERTY_DESCRIPTION:
						if (String.IsNullOrEmpty(value))
							break;

						// CRLF pairs become spaces so the description stays on one exported line,
						// and the result is then trimmed.
						description = value.Replace("\r\n", " ").Trim();
						record.Fields[mapping.ColumnNumber] = description;
						break;
				}
			}

			//If activity is non hourly or non chargeable clear the Use Rate column
			if (rateIndex >= 0 && (!string.IsNullOrEmpty(notHourly) || !string.IsNullOrEmpty(notChargable)))
				record.Fields[rateIndex] = string.Empty;
        }

		/// <summary>
		/// Resolves an account id to the account's Identifier through a newly created
		/// IAccountService. Returns empty for an empty id or when no account matches.
		/// </summary>
		internal string GetAccountById(string value)
		{
			if (String.IsNullOrEmpty(value))
				return string.Empty;

			var account = ((ICompanyFile)CompanyFile).Application.CreateService<IAccountService>((ICompanyFile)CompanyFile).GetItemById(Convert.ToInt32(value));
			if (account != null)
			{
				return account.Identifier;
			}

			return string.Empty;
		}

		/// <summary>
		/// Follows the same pattern as GetAccountById through ITaxCodeService, returning the tax
		/// code's Code.
		/// </summary>
		internal string GetTaxCodeById(string value)
		{
			if (String.IsNullOrEmpty(value))
				return string.Empty;

			var taxCode = ((ICompanyFile) CompanyFile).Application.CreateService<ITaxCodeService>((ICompanyFile) CompanyFile).GetItemById(Convert.ToInt32(value));
			if (taxCode != null)
				return taxCode.Code;

			return string.Empty;
		}
	}


}
