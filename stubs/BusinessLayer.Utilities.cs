// Stand-in for the business layer's utilities (VALNEVIK.Huxley.BusinessLayer.Utilities).
using System;
using System.Collections.Generic;
using System.Linq;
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

    /// <summary>Copies the properties a contract names from one object to another (a line copied onto a new line of another document).</summary>
    public static class InterfaceCopier
    {
        public static void CopyReferenceAndValueType<T>(object destination, object source)
        {
            var properties = typeof(T).GetProperties().Concat(typeof(T).GetInterfaces().SelectMany(i => i.GetProperties()));
            foreach (var property in properties)
            {
                var from = property.DeclaringType.IsInstanceOfType(source) ? property : source.GetType().GetInterfaces().SelectMany(i => i.GetProperties()).FirstOrDefault(p => p.Name == property.Name);
                if (from == null || !from.CanRead)
                {
                    continue;
                }
                var value = from.GetValue(source);
                if (property.CanWrite)
                {
                    property.SetValue(destination, value);
                }
                else if (value is IMutableAmount && property.GetValue(destination) is IMutableAmount)
                {
                    ((IMutableAmount)property.GetValue(destination)).Value = ((IMutableAmount)value).Value;
                }
            }
        }
    }
}
