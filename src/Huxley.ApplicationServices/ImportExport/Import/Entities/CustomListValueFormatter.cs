/*
 * Fills a custom list value entity from the first record of an import row, reading each mapped
 * column by its property name, then attaches the entity to the custom list picked by the row's
 * type letter and list number. The type and list number are gathered during the loop and resolved
 * through the custom list service only after every mapping is read, so their column order does not
 * matter. In Update mode on an existing entity, the UpdateName column replaces the stored text.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.Services.API.Core;

    internal class CustomListValueFormatter : LineImportFormatter<ICustomListValue>
    {
        private readonly ISAPICompanyFile companyFile;

        internal CustomListValueFormatter(
           ISAPICompanyFile companyFile,
           IDataCache dataCache)
            : base(dataCache)
        {
            this.companyFile = companyFile;
        }

        public override ICustomListValue SetEntity(
            ICustomListValue entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode)
        {
            // Only the first record is read; any further records in data are ignored.
            var records = data.FirstOrDefault();

            // These stay Invalid and 0 unless the Type and ListIndex columns are mapped, and the
            // lookup below runs with whatever they hold.
            var type = CustomListType.Invalid;
            int customListIndex = 0;
            foreach (var mapping in mappings)
            {
                var fieldValue = records.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {
                    case "Value":
                       SetProperty(entity, mapping.Property, fieldValue);
                        break;
                    case "Type":
                        type = CustomListTypeParse(fieldValue);
                        break;
                    case "ListIndex":
                        // The file's list numbers start at 1, so "3" becomes index 2.
                        customListIndex = System.Convert.ToInt32(fieldValue);
                        customListIndex -= 1;
                        break;
                    // Skipped for new entities and for modes other than Update. Both this case and
                    // Value write the Value property, so whichever mapping comes later in the
                    // sequence wins.
                    case "UpdateName":
                        if (mode != DuplicateCheckMode.Update || entity.IsNew)
                        {
                            break;
                        }

                        // A 35-character name keeps its first 30 characters.
                        var truncated = fieldValue.Length > 30 ? fieldValue.Remove(30) : fieldValue;
                        SetProperty(entity, "Value", truncated);
                        break;
                }
            }
            
            var customList = this.companyFile.Application.CreateService<API.Services.Entities.ICustomListService>(this.companyFile)
                     .GetCustomListByTypeIndex(type, customListIndex);
            entity.CustomListId = customList.Id;

            return entity;
        }

        private CustomListType CustomListTypeParse(string value)
        {
            // The region decides which letter means a sale list: in NZ "V" gives Sale and "S"
            // gives Invalid, and elsewhere the reverse. Letters are upper-cased first, so "i"
            // gives Inventory, and unknown letters give Invalid.
            ComplianceRegion complianceRegion = companyFile.ProductProfile.ComplianceRegion;
            switch (value.ToUpper())
            {
                case "I":
                    return CustomListType.Inventory;
                case "C":
                    return CustomListType.Card;
                case "S":
                    if (complianceRegion != ComplianceRegion.NZ)
                    {
                        return CustomListType.Sale;
                    }

                    return CustomListType.Invalid;
                case "V":
                    if (complianceRegion == ComplianceRegion.NZ)
                    {
                        return CustomListType.Sale;
                    }

                    return CustomListType.Invalid;

                case "E":
                    return CustomListType.Employee;
                case "P":
                    return CustomListType.Project;
            }

            return CustomListType.Invalid;
        }
    }
}
