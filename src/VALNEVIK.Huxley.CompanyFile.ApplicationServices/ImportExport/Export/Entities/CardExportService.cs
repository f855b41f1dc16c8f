/*
 * Declares the line-based export formatter for card detail records. Its only member is a
 * constructor that hands the company file to LineExportFormatter, so how card fields are written
 * is decided by that base class and by the export service that creates it.
 */
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.API.Entities.FinancialServices.Eft;
using VALNEVIK.Huxley.Extensions.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Cache;


namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Export.Entities
{
    internal class CardExportFormatter : LineExportFormatter<ICardDetail>
    {
        public CardExportFormatter(ISAPICompanyFile companyFile) : base(companyFile) { }
    }
}
