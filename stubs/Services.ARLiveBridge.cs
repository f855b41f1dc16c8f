// Stand-in for the bridge to the product's new stack (not here: every call answers the empty value of its return type) (VALNEVIK.Huxley.Services.ARLiveBridge).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.ARLiveBridge
{
    public static class RunNewStack
    {
        public static T Execute<T>(string method, ICompanyFile companyFile, params object[] args)
        {
            var type = typeof(T);
            if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return (T)Activator.CreateInstance(type);
            }
            return (T)GenericEntity.DefaultOf(type);
        }
    }
}
