namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	using API.Entities.Lines;
	using API.Services.CompanyFile.ImportExport;

	/// <summary>
	/// Provides import functionality for the PayBillEventLine entity api.
	/// </summary>
	internal class PayBillLineFormatter : LineImportFormatter<IPayBillEventLineBase>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PayBillLineFormatter"/> class.
		/// </summary>
		/// <param name="dataCache">The data cache.</param>
		internal PayBillLineFormatter(IDataCache dataCache)
			: base(dataCache)
		{
		}
	}
}
