// Stand-in for the business layer's transactions (VALNEVIK.Huxley.BusinessLayer.Framework.Utilities): a scope over the company file's in-memory
// store, which a scope disposed without Complete puts back as it was when the scope began (the entities stored, and their values, lines and
// amounts); and its localisation helper (dates and times in the company file's culture).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Utilities
{
    public sealed class HuxleyTransactionScope : IDisposable
    {
        private Action _rollBack;

        public HuxleyTransactionScope(ISAPIConnection connection)
        {
            var store = connection as Connection;
            _rollBack = store == null || store.CompanyFile == null ? null : Kept(store.CompanyFile);
        }

        public HuxleyTransactionScope(ISAPIConnection connection, TimeSpan timeout)
            : this(connection)
        {
        }

        public void Complete()
        {
            _rollBack = null;
        }

        public void Dispose()
        {
            var rollBack = _rollBack;
            _rollBack = null;
            if (rollBack != null)
            {
                rollBack();
            }
        }

        /// <summary>What puts the store back as it is now: its entities, and the values, lists and dictionaries they hold (their lines, amounts, properties).</summary>
        private static Action Kept(CompanyFile companyFile)
        {
            var entities = companyFile.Stored.ToList();
            var bags = new List<KeyValuePair<GenericEntity, Dictionary<string, object>>>();
            var lists = new List<KeyValuePair<IList, List<object>>>();
            var dictionaries = new List<KeyValuePair<IDictionary, List<DictionaryEntry>>>();
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var held = new Stack<object>(entities);
            while (held.Count > 0)
            {
                var value = held.Pop();
                if (value == null || value is string || value.GetType().IsValueType || !seen.Add(value))
                {
                    continue;
                }
                var entity = value as GenericEntity;
                var list = value as IList;
                var dictionary = value as IDictionary;
                if (entity != null)
                {
                    bags.Add(new KeyValuePair<GenericEntity, Dictionary<string, object>>(entity, new Dictionary<string, object>(entity.Values)));
                    entity.Values.Values.ToList().ForEach(held.Push);
                }
                else if (list != null && !list.IsFixedSize)
                {
                    lists.Add(new KeyValuePair<IList, List<object>>(list, list.Cast<object>().ToList()));
                    list.Cast<object>().ToList().ForEach(held.Push);
                }
                else if (dictionary != null && !dictionary.IsReadOnly)
                {
                    dictionaries.Add(new KeyValuePair<IDictionary, List<DictionaryEntry>>(dictionary, dictionary.Keys.Cast<object>().Select(k => new DictionaryEntry(k, dictionary[k])).ToList()));
                    dictionary.Values.Cast<object>().ToList().ForEach(held.Push);
                }
            }
            return () =>
            {
                companyFile.Stored.Clear();
                companyFile.Stored.AddRange(entities);
                bags.ForEach(b => b.Key.Values = new Dictionary<string, object>(b.Value));
                lists.ForEach(l => { l.Key.Clear(); l.Value.ForEach(i => l.Key.Add(i)); });
                dictionaries.ForEach(d => { d.Key.Clear(); d.Value.ForEach(e => d.Key[e.Key] = e.Value); });
            };
        }
    }

    public static class LocalisationHelper
    {
        public static string GetFormattedDateShort(DateTime dateTime, CultureInfo cultureInfo)
        {
            return dateTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern, cultureInfo);
        }

        public static string GetFormattedTimeLong(DateTime dateTime, CultureInfo cultureInfo)
        {
            return dateTime.ToString(cultureInfo.DateTimeFormat.LongTimePattern, cultureInfo);
        }
    }
}
