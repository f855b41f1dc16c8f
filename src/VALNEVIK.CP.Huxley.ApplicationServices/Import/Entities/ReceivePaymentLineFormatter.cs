/*
 * Declares an import line formatter for receive-payment event lines that adds no logic of its own,
 * so all of its behaviour comes from the generic LineImportFormatter base.
 */
using VALNEVIK.Huxley.API.Entities.Headers;
using VALNEVIK.Huxley.API.Entities.Headers.Sales;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Serialisation;
using VALNEVIK.Huxley.ApplicationServices.Exceptions;
using VALNEVIK.Huxley.ApplicationServices.Extensions;
using VALNEVIK.Huxley.ApplicationServices.Helpers;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Entities.Headers;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Entities.Lines;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.EntityFormatters;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.Mapping;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.ImportFormatters;
using VALNEVIK.Huxley.BusinessLayer.ApplicationFlow;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    /// <summary>
    /// Closing the base over IReceivePaymentEventLineBase fixes the line type this formatter works
    /// with, and no base member is overridden here.
    /// </summary>
    internal class ReceivePaymentLineFormatter : LineImportFormatter<IReceivePaymentEventLineBase>
    {
        /// <summary>
        /// Internal, so only code in this assembly can create it; the data cache goes straight to
        /// the base constructor with no null check or storage here.
        /// </summary>
        internal ReceivePaymentLineFormatter(IDataCache dataCache) : base(dataCache)
        {
        }
    }
}
