// Stand-in for the business layer's transactions (the in-memory store has nothing to commit or roll back) (VALNEVIK.Huxley.BusinessLayer.Framework.Utilities).
using System;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Utilities
{
    public sealed class HuxleyTransactionScope : IDisposable
    {
        public HuxleyTransactionScope(ISAPIConnection connection)
        {
        }

        public HuxleyTransactionScope(ISAPIConnection connection, TimeSpan timeout)
        {
        }

        public void Complete()
        {
        }

        public void Dispose()
        {
        }
    }
}
