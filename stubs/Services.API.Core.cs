// Stand-in for the service layer (VALNEVIK.Huxley.Services.API.Core).
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public interface ISAPICompanyFile : ICompanyFile
    {
        Guid CloudDataFileGuid { get; }
        int UIAccessFlags { get; }
        IContainer Container { get; }
        IDataContext GetNewUnitOfWork(bool readOnly);
    }

    public interface ISAPIConnection : IConnection
    {
    }

    public interface IContainer
    {
        T Resolve<T>();
    }
}
