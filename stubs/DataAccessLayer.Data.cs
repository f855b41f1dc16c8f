// Stand-in for the data access layer (VALNEVIK.Huxley.DataAccessLayer.Data).
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.Data
{
    public interface IDataContext : IUnitOfWork
    {
        void SubmitChanges();
    }
}
