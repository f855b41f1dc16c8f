// Stand-in for the presentation layer's export services (VALNEVIK.Huxley.Presentation.API.Export): they list the records of a kind
// of data in its export view (Presentation.API.PresentationEntities.Export).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Presentation.API.Export
{
    public interface IPresentationExportService<T> : IService where T : class
    {
        IEnumerable<T> GetAllItems();
        IEnumerable<T> GetItems(object[] criterias);
    }
}
