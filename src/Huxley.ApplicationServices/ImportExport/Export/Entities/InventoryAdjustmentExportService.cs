/*
 * Declares a line formatter for inventory adjustment detail rows that adds no behaviour of its own
 * to LineExportFormatter.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    class InventoryAdjustmentExportFormatter : LineExportFormatter<IInventoryAdjustmentDetail>
    {
        /// <summary>
        /// Only passes the company file on to the LineExportFormatter constructor.
        /// </summary>
        public InventoryAdjustmentExportFormatter(ISAPICompanyFile companyFile)
            : base(companyFile)
        {
        }
    }
}
