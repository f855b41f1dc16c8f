/*
 * Copies one import row onto a job entity, going through each column mapping in turn and
 * converting the text according to its property. A customer card is looked up by number and a
 * parent job by identifier, and an unknown one clears that link. In Update mode a blank flag
 * column leaves the existing flag alone, while other modes treat blank as "not Y". Properties
 * without their own case are set by name through SetProperty.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.Services.API.Core;

    internal class JobFormatter : LineImportFormatter<IJob>
    {
        private readonly ISAPICompanyFile companyFile;

        internal JobFormatter(
           ISAPICompanyFile companyFile,
           IDataCache dataCache)
            : base(dataCache)
        {
            this.companyFile = companyFile;
        }

        public override IJob SetEntity(
            IJob entity,
            IEnumerable<IRecord> data,
            IEnumerable<PropertyMapping> mappings,
            DuplicateCheckMode mode)
        {
            var cardService = this.companyFile.Application.CreateService<ICardService>(this.companyFile);
            ICard card = null;
            var jobService = this.companyFile.Application.CreateService<IJobService>(this.companyFile);
            IJob job = null;

            var importRecord = data.FirstOrDefault();
            foreach (var mapping in mappings)
            {
                var fieldValue = importRecord.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {
                    case "CustomerCardId":
                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            break;
                        }

                        // int.Parse throws on non-numeric text such as "A12". A number with no
                        // matching card clears CustomerCardId rather than keeping the old one.
                        card = cardService.GetItemById(int.Parse(fieldValue));
                        if (card != null)
                        {
                            entity.CustomerCardId = card.Id;
                        }
                        else
                        {
                            entity.CustomerCardId = null;
                        }

                        break;

                    case "ParentJobId":
                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            break;
                        }

                        // The parent is found by its job identifier, not by its numeric id.
                        job = jobService.GetJobByIdentifier(fieldValue);
                        if (job != null)
                        {
                            entity.ParentJobId = job.Id;
                        }
                        else
                        {
                            entity.ParentJobId = null;
                        }

                        break;

                    case "IsHeader":
                        // Only an exact, case-sensitive "H" makes a header. Any other non-blank
                        // text, such as "h" or "D", makes it a detail job, and blank keeps the
                        // current setting.
                        entity.IsHeader = string.IsNullOrEmpty(fieldValue) ? entity.IsHeader : fieldValue.Equals("H");
                        break;

                    case "IsTrackingReimbursements":
                        // In Update, a blank column keeps the stored flag, and "y" in either case
                        // sets it.
                        if (mode == DuplicateCheckMode.Update)
                        {
                            if (string.IsNullOrEmpty(fieldValue))
                            {
                                break;
                            }

                            entity.IsTrackingReimbursements = fieldValue.ToUpperInvariant() == "Y";
                            break;
                        }

                        // Outside Update, blank or any text other than "y" or "Y" sets the flag to
                        // false.
                        entity.IsTrackingReimbursements = fieldValue.ToUpperInvariant() == "Y";
                        break;

                    // The column states whether the job is inactive, so its value is inverted: "Y"
                    // hides the job, while "N" keeps it visible, as does blank outside Update.
                    case "IsInActive":
                        if (mode == DuplicateCheckMode.Update)
                        {
                            if (string.IsNullOrEmpty(fieldValue))
                            {
                                break;
                            }

                            entity.IsVisible = fieldValue.ToUpperInvariant() != "Y";
                            break;
                        }

                        entity.IsVisible = fieldValue.ToUpperInvariant() != "Y";
                        break;

                    case "Identifier":
                        // A 32-character identifier keeps its first 30 characters.
                        fieldValue = fieldValue.Length > 30 ? fieldValue.Remove(30) : fieldValue;
                        entity.Identifier = fieldValue;
                        break;
                    case "PercentCompleted":
                        // Every % sign is removed, so "75%" reaches SetProperty as "75".
                        fieldValue = fieldValue.Replace("%","");
                        SetProperty(entity, mapping.Property, fieldValue);
                        break;
                    default:
                        // Any other column is set on the property of the same name.
                        SetProperty(entity, mapping.Property, fieldValue);
                        break;
                }
            }

            return entity;
        }
    }
}
