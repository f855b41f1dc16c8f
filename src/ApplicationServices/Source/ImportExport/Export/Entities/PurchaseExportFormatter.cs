/*
 * Binds the shared line-based export formatter to purchase detail records; it adds no behaviour
 * and only passes the company file to the base constructor.
 */
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class PurchaseExportFormatter : LineExportFormatter< IPurchaseDetail >
    {
        public PurchaseExportFormatter(ISAPICompanyFile companyFile) : base( companyFile )
        {
        }
    }
}
