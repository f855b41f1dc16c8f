/*
 * Holds one imported row's fields as a string list and groups rows of fields into records.
 * SingleLineRowsToRecords makes each row its own one-record group, while MultilineRowsToRecords
 * lazily gathers consecutive rows into one group until it meets a separator row. Fields reads past
 * its end as an empty string and ignores writes past its end, so short rows act as if padded with
 * blanks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    [Serializable]
    public class Record : IRecord
    {
        private ListOfStrings _fields;

        public IList<string> Fields
        {
            get { return _fields; }
        }
        
        public static IEnumerable<IEnumerable<IRecord>> SingleLineRowsToRecords(IEnumerable<IEnumerable<string>> rows)
        {
            // A null rows argument yields no groups, and each Record is built only when the result
            // is enumerated.
            return (rows ?? Enumerable.Empty<IEnumerable<string>>()).Select(row => new Record[] { new Record(row) });
        }

        public static IEnumerable<IEnumerable<IRecord>> MultilineRowsToRecords(IEnumerable<IEnumerable<string>> rows)
        {
            var thisrow = new List<IRecord>();
            foreach (var row in rows)
            {
                // A separator is either a null row or a row with at least one field where every
                // field is null or whitespace. A row with no fields is not a separator and becomes
                // a record with zero fields. Example: rows A, B, ["", " "], C give the groups [A,
                // B] and [C]. Back-to-back separators add nothing, because the current group is
                // still empty.
                if (row == null || (row.Any() && row.All(string.IsNullOrWhiteSpace)))
                {
                    if (thisrow.Any()) yield return thisrow;

                    // A fresh list is started instead of clearing the old one, so a group already
                    // yielded to the caller stays unchanged.
                    thisrow = new List<IRecord>();
                    continue;
                }

                thisrow.Add(new Record(row));
            }

            if (thisrow.Any()) yield return thisrow;
        }
        
        public Record() : this(new List<string>())
        {
        }
        
        public Record(IEnumerable<string> strings) : this(strings, null)
        {
        }

        public Record(IEnumerable<string> strings, string line)
        {
            // The source strings are copied into a new list, so later changes to the source do not
            // reach this record.
            _fields = new ListOfStrings(strings);
        }

        public int Count
        {
            get
            {
                return _fields.Count;
            }
        }

        [Serializable]
        class ListOfStrings : IList<string>
        {
            private List<string> _fields = new List<string>();

            public ListOfStrings(IEnumerable<string> source)
            {
                _fields = new List<string>(source);
            }

            #region IList<string> Members

            public int IndexOf(string item)
            {
                return _fields.IndexOf(item);
            }

            public void Insert(int index, string item)
            {
                _fields.Insert(index, item);
            }

            public void RemoveAt(int index)
            {
                _fields.RemoveAt(index);
            }

            public string this[int index]
            {
                get
                {
                    // Example: with fields ["a", "b"], index 5 reads as "", but a negative index
                    // still goes to List and throws.
                    if (index >= _fields.Count)
                    {
                        return "";
                    }

                    return _fields[index];
                }

                set
                {
                    // Writes past the end are dropped rather than growing the list; Add is the way
                    // to extend it.
                    if (index >= _fields.Count)
                    {
                        return;
                    }

                    _fields[index] = value;
                }
            }

            public void Add(string item)
            {
                _fields.Add(item);
            }

            public void Clear()
            {
                _fields.Clear();
            }

            public bool Contains(string item)
            {
                return _fields.Contains(item);
            }

            public void CopyTo(string[] array, int arrayIndex)
            {
                _fields.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return _fields.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public bool Remove(string item)
            {
                return _fields.Remove(item);
            }

            public IEnumerator<string> GetEnumerator()
            {
                return _fields.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _fields.GetEnumerator();
            }

            #endregion
        }
    }
}
