namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
    #region using directive

    using VALNEVIK.Huxley.API.Core.Information;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Formatters;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.IO;
    using VALNEVIK.Huxley.Services.API.Core;

    #endregion

    /// <summary>
    /// Formatter for service sales event
    /// </summary>
    internal class SalesServiceFormatter : SalesBaseFormatter
    {
        #region Public Constructors

        /// <summary>
        /// Caching data for service sales event
        /// </summary>
        /// <param name="companyFile">The company file.</param>
        /// <param name="dataCache">The data cache.</param>
        public SalesServiceFormatter(ISAPICompanyFile companyFile, IDataCache dataCache)
            : base(companyFile, dataCache)
        {
        }

        #endregion
    }
}
