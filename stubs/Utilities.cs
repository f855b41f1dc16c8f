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

        /// <summary>The Australian payroll year a date falls in: the year ending on 30 June, named by that June's calendar year.</summary>
        public static int GetPayrollYear(this DateTime date)
        {
            return date.Month >= 7 ? date.Year + 1 : date.Year;
        }

        /// <summary>The later of the two dates; a missing one does not count.</summary>
        public static DateTime Max(DateTime date, DateTime? other)
        {
            return other.HasValue && other.Value > date ? other.Value : date;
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

        /// <summary>The first characters of the text, at most the given number.</summary>
        public static string Left(this string value, int length)
        {
            return value == null || value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>The text without its carriage returns and line feeds.</summary>
        public static string RemoveCRLF(this string value)
        {
            return value == null ? null : value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}
