// Stand-in for the service layer's entity services (VALNEVIK.Huxley.Services.API.EntityServices).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Services.API.EntityServices
{
    public interface ISAPICategoryService : IIntBusinessObjectService<ICategory> { }

    public interface ISAPICustomListService : IService
    {
        IEnumerable<ICustomList> GetAllCustomLists();
    }

    public interface ISAPICustomListValueService : IService
    {
        IEnumerable<ICustomListValue> GetAllItems();
    }

    public interface ISAPIAccountService : IService
    {
        IEnumerable<IAccount> GetAllItems(bool includeInactive);
    }

    public interface ISAPITaxCodeService : IService
    {
        IEnumerable<ITaxCode> GetAllItems(bool includeInactive);
    }

    public interface ISAPIPaymentMethodService : IService
    {
        IEnumerable<IPaymentMethod> GetAllItems();
    }

    public interface ISAPIUserPreferencesService : IService
    {
        ulong GetCurrentUserPreferenceVersion();
        IUserPreferences GetPreferences(int userId);
    }
}
