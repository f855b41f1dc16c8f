// Stand-in for the service layer (VALNEVIK.Huxley.Services.API.Core).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.API.Repositories;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public interface ISAPICompanyFile : ICompanyFile
    {
        Guid CloudDataFileGuid { get; }
        int UIAccessFlags { get; }
        IContainer Container { get; }
        IDataContext GetNewUnitOfWork(bool readOnly);
        IRepositoryFactory RepositoryFactory { get; }
        IUnitOfWork GetSummaryDataSession(bool readOnly);
    }

    public interface ISAPIBusinessObjectService<T> : IBusinessObjectService<T> where T : class
    {
        T InsertItem(T item, out IEnumerable<IValidationResult> validationResults);
    }

    public interface ISAPIConnection : IConnection
    {
        bool IsSqlAzureConnection { get; }
        string ConnectionString { get; }
    }

    public interface IContainer
    {
        T Resolve<T>();
    }

    public interface ISAPIDefaultAccountSettingsService : IDefaultAccountSettingsService
    {
        IEnumerable<IValidationResult> Validate(IDefaultAccountSetting setting);
    }

    public interface ISAPIAccountingPropertiesService : IAccountingPropertiesService
    {
    }
}
