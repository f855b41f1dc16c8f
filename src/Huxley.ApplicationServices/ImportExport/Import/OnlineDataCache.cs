/*
 * Per-company-file cache of lookup data used during import. Accounting properties, preferences and
 * settings are fetched on first request and kept. Entity lists are loaded lazily from a per-type
 * factory table, and id-keyed maps are derived from those lists. AddOrUpdateItem keeps the map and
 * list for a type in step, and types without a factory get a cached empty list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import
{
    internal partial class OnlineDataCache : IDataCache
    {
        /// <summary>
        /// Only these three entity types are loaded from services. GetItemList returns an empty
        /// list for any other T.
        /// </summary>
        private static readonly IReadOnlyDictionary<Type, Func<ICompanyFile, IEnumerable<IEntity>>> Factories = new Dictionary<Type, Func<ICompanyFile, IEnumerable<IEntity>>>
        {
            { typeof(IAccount), c => c.Application.CreateService<IAccountService>(c).GetAllItems() },
            { typeof(ICardLookup), c => c.Application.CreateService<IPresentationLookupService>(c).GetAllCardLookups() },
            { typeof(ITaxCode), c => c.Application.CreateService<ITaxCodeService>(c).GetAllItems() }
        };

        private readonly ICompanyFile _companyFile;
        private readonly IDictionary<Type, IReadOnlyList<IEntity>> _listCache = new Dictionary<Type, IReadOnlyList<IEntity>>();
        /// <summary>
        /// Values are IDictionary&lt;int, T&gt; for varying T, so they are stored as object and
        /// cast back in GetItemMap.
        /// </summary>
        private readonly IDictionary<Type, object> _mapCache = new Dictionary<Type, object>();
        private IAccountingProperties _accountingProperties;
        private IIntCompanyPreferences _companyPreferences;
        private IIntCompanySettings _companySettings;

        public OnlineDataCache(ICompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IAccountingProperties GetAccountingProperties()
        {
            // The null-coalescing pattern does not remember a null result, so the next call
            // fetches the value again.
            return _accountingProperties ?? (_accountingProperties = _companyFile.AccountingProperties);
        }

        public IIntCompanyPreferences GetCompanyPreferences()
        {
            // If the factory returns no service, the null-conditional yields null preferences
            // instead of throwing. The settings getter below follows the same pattern.
            return _companyPreferences ?? (_companyPreferences = (IIntCompanyPreferences)_companyFile.Application.CreateService<ICompanyPreferencesService>(_companyFile)?.GetPreferences());
        }

        public IIntCompanySettings GetCompanySettings()
        {
            return _companySettings ?? (_companySettings = (IIntCompanySettings)_companyFile.Application.CreateService<ICompanySettingsService>(_companyFile)?.GetSettings());
        }

        public IEnumerable<T> GetItemList<T>() where T : class, IEntity
        {
            if (_listCache.TryGetValue(typeof(T), out var list))
            {
                return (IEnumerable<T>)list;
            }

            if (Factories.TryGetValue(typeof(T), out var factory))
            {
                // The concrete List<T> is cached, which AddOrUpdateItem needs when it casts the
                // result back to IList<T>.
                var value = factory(_companyFile).Cast<T>().ToList();
                _listCache.Add(typeof(T), value);
                return value;
            }

            var empty = new List<T>();
            // Caching the empty list means items added later through AddOrUpdateItem land in this
            // same instance.
            _listCache.Add(typeof(T), empty);
            return empty;
        }

        public IDictionary<int, T> GetItemMap<T>() where T : class, IEntity
        {
            if (_mapCache.TryGetValue(typeof(T), out var map))
            {
                return (IDictionary<int, T>)map;
            }

            // ToDictionary throws if two entities share an Id.
            var value = GetItemList<T>().ToDictionary(entity => entity.Id);
            _mapCache.Add(typeof(T), value);
            return value;
        }

        public void AddOrUpdateItem<T>(T item)
            where T : class, IEntity
        {
            // Getting the map first builds it from the list when it is not yet cached, so the item
            // is not counted twice. The list then drops its old entry with the same Id and appends
            // the item, leaving one copy per Id to match the map.
            GetItemMap<T>()[item.Id] = item;

            var list = (IList<T>)GetItemList<T>();
            list.RemoveItem(iter => iter.Id == item.Id);
            list.Add(item);
        }
    }
}
