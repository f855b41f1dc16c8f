/*
 * Binds the generic line import formatter to cash payment event lines and passes the shared data
 * cache to its base.
 */
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    internal class CashPaymentLineFormatter : LineImportFormatter<ICashPaymentEventLineBase>
    {
        internal CashPaymentLineFormatter(IDataCache dataCache) : base(dataCache)
        {
        }
    }
}
