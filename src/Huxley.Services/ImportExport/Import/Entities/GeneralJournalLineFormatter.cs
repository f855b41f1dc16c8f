/*
 * Gives general journal lines a formatter that adds nothing to the generic line import formatter
 * and only passes the data cache to it.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.PresentationDomain.Commands.Helpers.GeneralJournals;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.Utilities;
using static VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.GeneralJournalImportService;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class GeneralJournalLineFormatter : LineImportFormatter<IGeneralAccountingEventLine>
    {
        internal GeneralJournalLineFormatter(IDataCache dataCache) : base(dataCache)
        {
        }
    }
}
