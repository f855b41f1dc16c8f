/*
 * Line formatter for cash receipt event lines; it adds nothing to its base except passing the data
 * cache through.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	internal class CashReceiptLineFormatter : LineImportFormatter<ICashReceiptEventLineBase>
	{
		internal CashReceiptLineFormatter( IDataCache dataCache)
			: base( dataCache)
		{
		}
	}
}
