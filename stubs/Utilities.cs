// Stand-in for the product's utilities (VALNEVIK.Huxley.Utilities).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        public static DateTime TodayForServices()
        {
            return DateTime.Today;
        }

        public static DateTime Min(DateTime first, DateTime second)
        {
            return first <= second ? first : second;
        }

        public static DateTime NowForServices()
        {
            return DateTime.Now;
        }

        public static DateTime NowForClient()
        {
            return DateTime.Now;
        }

        /// <summary>The last day of an Australian payroll year: 30 June of the year it is named by.</summary>
        public static DateTime PayrollYearEndDate(int payrollYear)
        {
            return new DateTime(payrollYear, 6, 30);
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

        public static DateTime GetMonthEndDay(int year, int month)
        {
            return new DateTime(year, month, DateTime.DaysInMonth(year, month));
        }

        public static DateTime GetFirstDayOfThisMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }
    }

    public static class RoundingUtility
    {
        /// <summary>An amount of the company's own currency, to the cent.</summary>
        public static decimal RoundLocalCurrency(this decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>An amount that may be missing, to the cent (a missing one is none).</summary>
        public static decimal RoundLocalCurrency(this decimal? value)
        {
            return RoundLocalCurrency(value.GetValueOrDefault());
        }

        /// <summary>A unit amount, to the hundredth of a cent.</summary>
        public static decimal RoundUnitAmount(this decimal? value)
        {
            return RoundUnitAmount(value.GetValueOrDefault());
        }

        public static decimal Round(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>A price of one unit: to six places, as the sale screens keep unit prices.</summary>
        public static decimal RoundUnitAmount(this decimal value)
        {
            return Round(value, 6);
        }
    }

    public static class DictionaryExtensions
    {
        /// <summary>The value under the key, else the default the function gives.</summary>
        public static TValue GetValueOr<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> defaultValue)
        {
            TValue value;
            return dictionary != null && dictionary.TryGetValue(key, out value) ? value : defaultValue();
        }
    }

    public static class DecimalExtensions
    {
        public static decimal Round(this decimal value, int decimals)
        {
            return RoundingUtility.Round(value, decimals);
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

        /// <summary>Whether the text ends with any of the given endings.</summary>
        public static bool EndsWithAny(this string value, IEnumerable<string> endings, StringComparison comparison)
        {
            return value != null && endings.Any(e => value.EndsWith(e, comparison));
        }
    }

    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }
    }

    public static class ExceptionExtensions
    {
        public static Exception GetInnermostException(this Exception exception)
        {
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }
    }

    /// <summary>Checks the email addresses a user types: one or more, separated by semicolons.</summary>
    public static class EmailUtility
    {
        private static readonly System.Text.RegularExpressions.Regex EmailAddress = new System.Text.RegularExpressions.Regex(@"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");

        /// <summary>The addresses with commas taken as the separator they stand for and the blanks around them removed.</summary>
        public static string CleanUpEmailAddressDelimeter(string emailAddresses)
        {
            return emailAddresses == null ? null : string.Join(";", emailAddresses.Split(';', ',').Select(a => a.Trim()).Where(a => a.Length > 0));
        }

        /// <summary>Why the addresses are not valid, or empty when they are.</summary>
        public static string GetEmailAddressValidationResult(string emailAddresses)
        {
            var invalid = string.IsNullOrEmpty(emailAddresses) ? null : emailAddresses.Split(';').FirstOrDefault(a => !EmailAddress.IsMatch(a));
            return invalid == null ? string.Empty : "'" + invalid + "' is not a valid email address.";
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>The items as a list; an empty list when there are none.</summary>
        public static List<T> ToListWithCheck<T>(this IEnumerable<T> items)
        {
            return items == null ? new List<T>() : items.ToList();
        }
    }

    /// <summary>A calendar day: two dates are the same Date when they fall on the same day, whatever their time.</summary>
    public struct Date : IEquatable<Date>
    {
        public Date(DateTime value)
        {
            Value = value.Date;
        }

        public DateTime Value { get; }

        public bool Equals(Date other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is Date other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
