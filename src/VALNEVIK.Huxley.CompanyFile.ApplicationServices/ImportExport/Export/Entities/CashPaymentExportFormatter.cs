/*
 * Declares the line-based export formatter that CashPaymentExportService creates for cash payment
 * detail records. It only passes the company file to LineExportFormatter; the grouping of detail
 * lines under header lines is done by the service, not here.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Extensions.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class CashPaymentExportFormatter : LineExportFormatter<ICashPaymentDetail>
    {
        public CashPaymentExportFormatter(ISAPICompanyFile companyFile) : base(companyFile) { }
    }
}
