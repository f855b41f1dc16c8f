using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Imports a Retail Manager file: tax codes checked, suppliers, purchases and journals imported, each group of rows as one record.</summary>
    public interface IRetailImportManagerContainerService : IService
    {
        void SetCache(IDataCache dataCache);
        IEnumerable<IImportResult> ImportData(IEnumerable<IEnumerable<string>> rows, bool suppressChanges, ImportFileVersion fileVersion);
    }
}
