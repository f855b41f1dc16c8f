/*
 * Serializable result carrying whether any cached data was stale at refresh time.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CacheRefreshContainer : ICacheRefresh
    {
        public bool AnythingWasStale { get; set; }
    }
}
