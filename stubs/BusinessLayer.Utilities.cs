// Stand-in for the business layer's utilities (VALNEVIK.Huxley.BusinessLayer.Utilities).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Utilities
{
    public class MutableAmount : IMutableAmount
    {
        private readonly Func<decimal> _get;
        private readonly Action<decimal> _set;

        public MutableAmount(Func<decimal> get, Action<decimal> set)
        {
            _get = get;
            _set = set;
        }

        public decimal Value
        {
            get { return _get(); }
            set { _set(value); }
        }
    }

    /// <summary>Deep copies an object graph (as the product does before it hands a container to the new stack): every field is copied, shared references once.</summary>
    public static class ObjectCloner
    {
        public static object CloneObject(object source)
        {
            return Clone(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object Clone(object source, Dictionary<object, object> copies)
        {
            if (source == null || source is string || source is Type || source is MemberInfo || source is Delegate || source is Pointer || source.GetType().IsPrimitive || source.GetType().IsEnum)
            {
                return source;
            }
            object copy;
            if (copies.TryGetValue(source, out copy))
            {
                return copy;
            }
            var type = source.GetType();
            var array = source as Array;
            if (array != null)
            {
                var arrayCopy = (Array)array.Clone();
                copies[source] = arrayCopy;
                if (array.Rank == 1)
                {
                    for (var i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Clone(array.GetValue(i), copies), i);
                    }
                }
                return arrayCopy;
            }
            copy = RuntimeHelpers.GetUninitializedObject(type);
            copies[source] = copy;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, Clone(field.GetValue(source), copies));
                }
            }
            return copy;
        }
    }
}
