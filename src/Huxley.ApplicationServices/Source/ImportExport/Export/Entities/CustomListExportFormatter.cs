/*
 * Binds the shared line-based export formatter to custom list detail records; it adds no behaviour
 * and only hands the company file to the base constructor.
 */
using VALNEVIK.Huxley.API.Services.Container;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class CustomListExportFormatter : LineExportFormatter< ICustomListDetails >
    {
        public CustomListExportFormatter(ISAPICompanyFile companyFile) : base( companyFile )
        {
        }
    }
}
