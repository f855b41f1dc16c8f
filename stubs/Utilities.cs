// Stand-in for the product's utilities (VALNEVIK.Huxley.Utilities).
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        public static DateTime TodayForServices()
        {
            return DateTime.Today;
        }

        public static DateTime NowForServices()
        {
            return DateTime.Now;
        }
    }

    public static class RoundingUtility
    {
        public static decimal Round(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
    }

    public static class StringExtensions
    {
        public static bool IsBlank(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
