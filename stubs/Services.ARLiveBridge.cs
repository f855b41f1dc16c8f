// Stand-in for the bridge to the product's new stack (not here: every call answers the empty value of its return type (an empty entity of an interface), or what the new stack is told it holds for the company file, and is noted for the company file it names) (VALNEVIK.Huxley.Services.ARLiveBridge).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.ARLiveBridge
{
    public static class RunNewStack
    {
        private static readonly ConditionalWeakTable<ICompanyFile, List<KeyValuePair<string, object[]>>> Calls =
            new ConditionalWeakTable<ICompanyFile, List<KeyValuePair<string, object[]>>>();

        /// <summary>What the layer handed on to the new stack for a company file: each method's name and arguments, in order.</summary>
        public static IList<KeyValuePair<string, object[]>> CallsFor(ICompanyFile companyFile)
        {
            return Calls.GetOrCreateValue(companyFile);
        }

        /// <summary>The new stack's operations that the layer names (nameof) rather than spells; each is handed on through Execute.</summary>
        public static object InvokeUpdateLinkedDocument(params object[] args)
        {
            return Execute<object>(nameof(InvokeUpdateLinkedDocument), args);
        }

        public static object InvokeGetPaymentEvents(params object[] args)
        {
            return Execute<object>(nameof(InvokeGetPaymentEvents), args);
        }

        private static readonly ConditionalWeakTable<ICompanyFile, Dictionary<string, object>> Held =
            new ConditionalWeakTable<ICompanyFile, Dictionary<string, object>>();

        /// <summary>Tells the new stack what it holds for a company file and answers a method with (the business's online payment settings).</summary>
        public static void Holds(ICompanyFile companyFile, string method, object answer)
        {
            Held.GetOrCreateValue(companyFile)[method] = answer;
        }

        public static T Execute<T>(string method, params object[] args)
        {
            var companyFile = args.OfType<ICompanyFile>().FirstOrDefault();
            if (companyFile != null)
            {
                CallsFor(companyFile).Add(new KeyValuePair<string, object[]>(method, args));
                object held;
                if (Held.GetOrCreateValue(companyFile).TryGetValue(method, out held))
                {
                    return (T)held;
                }
            }
            var type = typeof(T);
            if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // an empty answer: its lists and entities are empty rather than missing, in its fields as in its properties
                var answer = Activator.CreateInstance(type);
                foreach (var property in type.GetProperties().Where(p => p.CanWrite && p.GetValue(answer) == null))
                {
                    property.SetValue(answer, Empty(property.PropertyType));
                }
                foreach (var field in type.GetFields().Where(f => !f.IsInitOnly && f.GetValue(answer) == null))
                {
                    field.SetValue(answer, Empty(field.FieldType));
                }
                return (T)answer;
            }
            return (T)Empty(type);
        }

        /// <summary>The empty value of a type: an empty list, an empty entity of an interface (as the generic service's), else the default.</summary>
        private static object Empty(Type type)
        {
            return GenericEntity.DefaultOf(type) ?? (type.IsInterface && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type) ? GenericEntity.Create(type) : null);
        }
    }
}
