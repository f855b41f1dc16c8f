// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Core): the service contracts every business service shares.
// Their instances are the generic service stand-in (GenericService) over the company file's store.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Core
{
    /// <summary>
    /// Declares the shared service contracts as bare interfaces, plus two empty marker attributes,
    /// with no behaviour of their own. IBusinessObjectService&lt;T&gt; gives each entity type its
    /// new, get, exists, insert, update and bulk delete calls. IIntBusinessObjectService&lt;T&gt;
    /// adds bulk insert and update. IActionServiceBase&lt;T&gt; joins it with IDeletingService, so
    /// action services also delete a single item by id.
    /// </summary>
    public interface IService
    {
        IApplication Application { get; }
        ICompanyFile CompanyFile { get; }
    }

    public interface IValidator
    {
        IEnumerable<IValidationResult> Validate(object entity);
        IEnumerable<IValidationResult> Validate(object entity, string propertyName);
        IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames);
        IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type rulesForType);
    }

    public interface IBusinessObjectServiceBase : IService, IValidator
    {
    }

    public interface IBusinessObjectService<T> : IBusinessObjectServiceBase where T : class
    {
        T GetNewItem();
        T GetItemById(int id);
        IEnumerable<T> GetAllItems();
        bool ItemExists(int id);
        T InsertItem(T item);
        T InsertItem(T item, out IEnumerable<IValidationResult> validationResults);
        T UpdateItem(T item);
        T UpdateItem(T item, ref IEnumerable<IValidationResult> validationResults);
        void DeleteItems(IEnumerable<int> ids);
    }

    /// <summary>A business service that deletes its entities by id.</summary>
    public interface IDeletingService : IService
    {
        void DeleteItem(int id);
    }

    public interface IIntBusinessObjectService<T> : IBusinessObjectService<T> where T : class
    {
        void InsertItems(IEnumerable<T> items);
        void UpdateItems(IEnumerable<T> items);
    }

    public interface IActionServiceBase<T> : IBusinessObjectService<T>, IDeletingService where T : class
    {
    }

    public interface ICompanySettingsService : IService
    {
        ICompanySettings GetSettings();
    }

    public interface ICompanyPreferencesService : IService, IValidator
    {
        ICompanyPreferences GetPreferences();
        void SetPreferences(ICompanyPreferences preferences);
    }

    public interface IUserPropertyService : IService
    {
        IUserProperty GetPropertyByCurrentUserAndName(string name);
        IUserProperty GetPropertyByName(string name);
        IEnumerable<IUserProperty> GetAllProperties(int userId);
        IUserPropertyInt GetNewUserPropertyInt(string name, int userId, int? value);
        IUserPropertyString GetNewUserPropertyString(string name, int userId, string value);
        void InsertProperty(IUserProperty property);
        void UpdateProperty(IUserProperty property);
        void InsertProperties(IEnumerable<IUserProperty> properties);
        void UpdateProperties(IEnumerable<IUserProperty> properties);
    }

    /// <summary>Lists of ids the user selected on a screen, kept by key (the rows ticked on prepare bank deposit).</summary>
    public interface ISelectedItemStoreService : IService
    {
        IEnumerable<int> GetSelectedItemIdByKey(string key);
        void DeleteSelectedItemIdByKey(string key);
        void InsertSelectedItemId(string key, IList<int> ids);
    }

    public interface ICompanyPropertyService : IService
    {
        ICompanyProperty GetPropertyByName(string name);
        ICompanyProperty GetProperty(KnownCompanyProperty property);
        ICompanyPropertyString GetNewCompanyPropertyString(string name, string value);
        ICompanyPropertyBool GetNewCompanyPropertyBool(string name, bool value);
        ICompanyPropertyInt GetNewCompanyPropertyInt(string name, int value);
        void InsertProperty(ICompanyProperty property);
        void UpdateProperty(ICompanyProperty property);
    }

    public interface IServiceBase
    {
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class LocalOnlyServiceInterfaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LocalOnlyMethodAttribute : Attribute
    {
    }

    public interface IUserPreferencesService : IService, IValidator
    {
        IUserPreferences GetPreferences(int userId);
        void SetPreferences(IUserPreferences preferences);
    }
}
