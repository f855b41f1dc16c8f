/*
 * Exports tax codes through the shared ExportService base in one of two modes, chosen by
 * IsConsolidated. Consolidated mode uses ConTaxCodeExportFormatter and exports only codes with
 * CodeType 0. In that mode the before and after hooks also pass a newline to ExportHeaderLine each
 * time the Code changes. Otherwise the plain TaxCodeExportFormatter exports all other codes and
 * the hooks do nothing. Both modes sort by Code. GetFormatter, GetAllItems and both hooks read
 * IsConsolidated, so it must be set before the export runs.
 */
using VALNEVIK.Huxley.ApplicationServices.BusinessServices;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class TaxCodeExportFormatter : LineExportFormatter<ITaxCodeDetail>
    {
        public TaxCodeExportFormatter(ISAPICompanyFile companyFile) : base(companyFile) { }
    }

    [RegisterProfiledType(typeof(ITaxCodeExportService))]
    [EndpointContract(typeof(ITaxCodeExportService))]
    public class TaxCodeExportService : ExportService<ITaxCodeDetail, ITaxCodePresentationExportService>, ITaxCodeExportService
    {
        public bool IsConsolidated { get; set; }

        /// <summary>
        /// Stream offset where an entity with a new Code began; it is only updated in consolidated
        /// mode.
        /// </summary>
        private long _currentRecHeaderPos;
        /// <summary>
        /// Code of the group in progress; it stays empty until the first consolidated entity sets
        /// it.
        /// </summary>
        private string _id = string.Empty;

        public TaxCodeExportService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override IExportFormatter<ITaxCodeDetail> GetFormatter(object[] parameters)
        {
            if (IsConsolidated)
                return new ConTaxCodeExportFormatter(CompanyFile);

            return new TaxCodeExportFormatter(CompanyFile);
        }

        /// <summary>
        /// Reads every tax code from the presentation export service and keeps those with CodeType
        /// 0 in consolidated mode, or all others otherwise. Ordering by Code keeps equal codes
        /// adjacent.
        /// </summary>
        protected override IEnumerable<ITaxCodeDetail> GetAllItems()
        {
            var taxService = CompanyFile.Application.CreateService<ITaxCodePresentationExportService>(CompanyFile);
            if (IsConsolidated)
            {
                var allTaxOpts = taxService.GetAllItems().Where(x => x.CodeType == 0);
                return allTaxOpts.OrderBy(x => x.Code);
            }

            var allTaxes = taxService.GetAllItems().Where(x => x.CodeType != 0);
            return allTaxes.OrderBy(x => x.Code);
        }

        /// <summary>
        /// Tax code fields are written exactly as the formatter produces them.
        /// </summary>
        protected override void FormatProperties(IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader)
        {
            // nothing need to be done
        }

        protected override void OnBeforeEntityExported(MemoryStream stream, ITaxCodeDetail entity)
        {
            if (IsConsolidated)
            {
                // Save the Current Position of Stream
                if (string.IsNullOrEmpty(_id))
                    _id = entity.Code;

                // The offset is taken when the Code differs from the one in progress; _id itself
                // is updated only later, in the after hook.
                if (_id != entity.Code)
                {
                    _currentRecHeaderPos = stream.Position;
                }
            }
        }

        protected override void OnAfterEntityExported(MemoryStream stream, ITaxCodeDetail entity, bool eof, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, IDataFormatProvider provider)
        {
            if (IsConsolidated)
            {
                string sEOL = Environment.NewLine;

                string section = string.Format("{0}", sEOL);

                // Example: codes A, A, B, with B starting at offset 90. The call for B passes
                // offset 90 and a newline to ExportHeaderLine, then adds the newline's length to
                // the saved offset and makes B the code in progress. There is no end-of-file step
                // here.
                if (_id != entity.Code)
                {
                    ExportHeaderLine(stream, _currentRecHeaderPos, section);
                    _currentRecHeaderPos += section.Length;
                    _id = entity.Code;
                }
            }
        }
    }
}
