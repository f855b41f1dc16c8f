using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>What every purchase screen's container holds: its reset parameters, whether the file has several locations, the user's form layouts.</summary>
    [Serializable]
    public class PurchaseContainer : IPurchaseContainer
    {
        public object ResetParameters { get; set; }
        public bool IsMultiLocationExists { get; set; }
        public IDictionary<string, string> UserPropertyString { get; set; }
    }
}
