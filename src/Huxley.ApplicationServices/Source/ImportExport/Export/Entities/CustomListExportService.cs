/*
 * Exports custom list values through the generic export service, supplying a custom list formatter
 * and rewriting the Type column of each record before output. The Type text is cut to its first
 * character in upper case. For company files in the New Zealand compliance region, a resulting S
 * is then replaced by V.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    /// <summary>
    /// CW 7.0 - Custom list export service that exports all card custom list values in the company file
    /// </summary>
    [RegisterProfiledType( typeof(ICustomListValueExportService) )]
    [EndpointContract( typeof(ICustomListValueExportService) )]
    public class CustomListExportService : ExportService<ICustomListDetails, ICustomListPresentationExportService>, ICustomListValueExportService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cf"></param>
        public CustomListExportService( ICompanyFile cf )
            : base( cf )
        {
        }

        /// <summary>
        /// Get formatter
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IExportFormatter<ICustomListDetails> GetFormatter( object[] parameters )
        {
            // A new formatter is created per call; the parameters are not used.
            return new CustomListExportFormatter( CompanyFile );
        }

        /// <summary>
        /// Replace properties with formatted values
        /// </summary>
        /// <param name="records"></param>
        /// <param name="mappings"></param>
        /// <param name="isHeader"> </param>
        protected override void FormatProperties( IEnumerable<IRecord> records, IEnumerable<PropertyMapping> mappings, bool isHeader )
        {
            var dataExportService = this.CompanyFile.Application.CreateService<ICustomListPresentationExportService>( CompanyFile );
            // SingleOrDefault picks the one mapping whose property is Type and throws when more
            // than one mapping has that property.
            var typePropertyMapping = mappings.SingleOrDefault( m => m.Property == "Type" );
            // This is true only when the company file's product profile is in the New Zealand
            // compliance region.
            bool isAuditLog = CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NewZealand;
            foreach ( var record in records )
            {
                // Records with no fields, and a Type mapping whose property is null, are passed
                // over unchanged.
                if ( record.Count == 0 || typePropertyMapping.Property == null )
                {
                    continue;
                }

                // Only the first character is kept and upper-cased, so "supplier" becomes "S".
                record.Fields[typePropertyMapping.ColumnNumber] =
                                                                 record.Fields[typePropertyMapping.ColumnNumber].Substring( 0, 1 ).ToUpper();
                // For New Zealand files that S becomes V, so "supplier" exports as "V".
                if ( isAuditLog && record.Fields[typePropertyMapping.ColumnNumber] == "S" )
                {
                    record.Fields[typePropertyMapping.ColumnNumber] = "V";
                }
            }
        }
    }
}
