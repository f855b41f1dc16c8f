// Stand-in for the business layer's transactions (the in-memory store has nothing to commit or roll back) and its localisation helper
// (dates and times in the company file's culture) (VALNEVIK.Huxley.BusinessLayer.Framework.Utilities).
using System;
using System.Globalization;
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
