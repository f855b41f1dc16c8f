// Stand-in for the data access layer (VALNEVIK.Huxley.DataAccessLayer.Data).
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.Data
{
    public interface ISubmittableContext
    {
        void SubmitChanges();
    }

    /// <summary>What a unit of work keeps for its length, one of each type (the validation context).</summary>
    public interface IMemoizer
    {
        T GetProperty<T>();
        T GetOrAddProperty<T>(Func<T> create);
        TResult GetOrAddResult<T1, T2, TResult>(Func<T1, T2, TResult> create, T1 first, T2 second);
    }

    public interface IDataContext : IUnitOfWork, ISubmittableContext
    {
        void SubmitChanges();
    }

    /// <summary>Hands out data contexts over the company file's connection; the store is live, so they have nothing left to write.</summary>
    public static class DataContextFactory
    {
        public static IDataContext GetDataContext(IConnection connection, bool readOnly, bool writeable)
        {
            return new DataContext();
        }
    }
}
