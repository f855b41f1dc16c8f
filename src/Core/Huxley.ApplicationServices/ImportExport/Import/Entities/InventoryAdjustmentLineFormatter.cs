/*
 * Specializes the generic line import formatter for inventory adjustment event lines without
 * adding behavior of its own.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    using Huxley.API.Entities.Lines;
    using Huxley.API.Services.CompanyFile.ImportExport;

    internal class InventoryAdjustmentLineFormatter : LineImportFormatter<IInventoryAdjustmentEventLine>
    {
        /// <summary>
        /// The data cache goes unchanged to the base formatter, which does all the work.
        /// </summary>
        internal InventoryAdjustmentLineFormatter(IDataCache dataCache)
            : base(dataCache)
        {
        }
    }
}
