/*
 * Helpers for import and export code. They parse and check text fields (integers, doubles,
 * decimals, amounts, dates, precision formats, ranges) and map short letter or digit codes to enum
 * values and back. They also read typed values from validation rule parameters, set nested
 * properties by dotted path through reflection, edit lists, compute balances due and add
 * validation results. Several parse helpers chain: ToAmount strips currency text and then calls
 * ToDecimal, and the format overloads pass the parsed value to IsValidPrecision. The only shared
 * state is the static regex used by ContainsNonSwiftCharacters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
	public static class ImportExportExtensions
	{
		/// <summary>
		/// Returns the first element whose runtime type is T. A null entry fails the `is T` test,
		/// so it is skipped even when T is a reference type. For example, {"a", 5, 7} with T = int
		/// returns 5.
		/// </summary>
		public static T GetFirstValueOfType<T>(this object[] parameters, T defaultValue)
		{
			if (parameters == null || parameters.Length == 0)
				return defaultValue;

			foreach (var i in parameters.Where(x => x is T).Cast<T>())
				return i;

			return defaultValue;
		}

		/// <summary>
		/// Applies the filter only to elements that are already of type T. For example, {3, "x", 8}
		/// with filter x &gt; 4 returns 8.
		/// </summary>
		public static T GetFirstValueOfType<T>(this object[] parameters, Func<T, bool> filter, T defaultValue)
		{
			if (parameters == null || parameters.Length == 0)
				return defaultValue;

			foreach (var i in parameters.Where(x => x is T)
										.Cast<T>()
										.Where(filter))
				return i;

			return defaultValue;
		}

		public static string GetFirstValueByName(this IEnumerable<RuleParameter> parameters, string name, string defaultValue)
		{
			// Retrieve parameter by name from Validation rule parmeters
			// return defaultValue if not set
			if (parameters == null || !parameters.Any())
				return defaultValue;

			// Both sides are lowercased, so the match ignores case. A null name becomes "" and
			// matches only an empty parameter name. When names repeat, the first one wins.
			name = (name ?? "").ToLower();

			foreach (var i in parameters.Where(p => (p.Name.ToLower() == name)))
				return i.Value;

			return defaultValue;
		}

		/// <summary>
		/// Only the first parameter with a matching name is used. If its Value does not parse as an
		/// int, such as "abc", defaultValue is returned even when a later duplicate would parse.
		/// </summary>
		public static int GetFirstValueByName(this IEnumerable<RuleParameter> parameters, string name, int defaultValue)
		{
			if (parameters == null || !parameters.Any())
				return defaultValue;

			name = (name ?? "").ToLower();

			foreach (var i in parameters)
			{
				if (i.Name.ToLower() == name)
					return i.Value.ToInteger(defaultValue);
			}

			return defaultValue;

		}

		/// <summary>
		/// Parses with NumberStyles.Any under the current culture. If the first matching Value does
		/// not parse, defaultValue is returned.
		/// </summary>
		public static double GetFirstValueByName(this IEnumerable<RuleParameter> parameters, string name, double defaultValue)
		{
			if (parameters == null || !parameters.Any())
				return defaultValue;

			name = (name ?? "").ToLower();

			foreach (var i in parameters)
			{
				if (i.Name.ToLower() == name)
					return i.Value.ToDouble(defaultValue);
			}

			return defaultValue;
		}

		/// <summary>
		/// Only FormatException is mapped to defaultValue. Other failures of Convert.ChangeType,
		/// such as overflow or an invalid cast, propagate to the caller. For example, "42" with T =
		/// int gives 42.
		/// </summary>
		public static T GetFirstValueByName<T>(this IEnumerable<RuleParameter> parameters, string name, T defaultValue)
		{
			// The (string)null cast picks the string overload, so an absent parameter comes back
			// as null rather than a default.
			var value = parameters.GetFirstValueByName(name, (string)null);
			if (value == null)
				return defaultValue;

			try
			{
				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Appends appendStr count times by recursion, one level per repeat. For example,
		/// "a".Append("-", 3) gives "a---". A count of zero or less returns s unchanged.
		/// </summary>
		public static string Append(this string s, string appendStr, Int32 count)
		{
			return (count <= 0) ? s : (s + appendStr).Append(appendStr, count - 1);
		}

		public static bool IsInteger(this string s)
		{
			return int.TryParse(s, out int _);
		}

		/// <summary>
		/// Uses int.TryParse under the current culture. Null, empty or non-integer text such as
		/// "1.0" gives null.
		/// </summary>
		public static int? ToInteger(this string s)
		{
			if (int.TryParse(s, out int ret))
				return ret;
			return null;
		}

		public static int ToInteger(this string s, int defaultValue)
		{
			return s.ToInteger() ?? defaultValue;
		}

		/// <summary>
		/// Parses under the current culture. Null, empty or unparsable text gives null.
		/// </summary>
		public static DateTime? ToDateTime(this string s)
		{
			if (!string.IsNullOrEmpty(s) && DateTime.TryParse(s, out DateTime ret))
				return ret;

			return null;
		}

		/// <summary>
		/// Same as the overload above, but parses with the given culture and DateTimeStyles.None.
		/// </summary>
		public static DateTime? ToDateTime(this string s, CultureInfo cultureInfo)
		{
			if (!string.IsNullOrEmpty(s) && DateTime.TryParse(s, cultureInfo, DateTimeStyles.None, out DateTime ret))
				return ret;

			return null;
		}

		/// <summary>
		/// NumberStyles.Any accepts currency symbols, group separators, parentheses, exponents and
		/// surrounding whitespace under the current culture.
		/// </summary>
		public static bool IsDouble(this string s)
		{
			return s.IsDouble(NumberStyles.Any);
		}

		public static bool IsDouble(this string s, NumberStyles numberStyles)
		{
			return double.TryParse(s, numberStyles, null, out double _);
		}

		/// <summary>
		/// Unparsable text returns defaultValue, which is 0 unless given. A real "0" and a failed
		/// parse therefore look the same.
		/// </summary>
		public static double ToDouble(this string s, double defaultValue = 0)
		{
			if (double.TryParse(s, NumberStyles.Any, null, out double ret))
				return ret;
			return defaultValue;
		}

		public static bool IsDecimal(this string s)
		{
			return s.IsDecimal(NumberStyles.Any);
		}

		public static bool IsDecimal(this string s, NumberStyles numberStyles)
		{
			return decimal.TryParse(s, numberStyles, null, out decimal _);
		}

		/// <summary>
		/// With NumberStyles.Any, parentheses mean a negative number, so "(5)" parses as -5.
		/// </summary>
		public static decimal? ToDecimal(this string s)
		{
			if (decimal.TryParse(s, NumberStyles.Any, null, out decimal ret))
				return ret;

			return null;
		}

		public static decimal ToDecimal(this string s, decimal defaultValue)
		{
			return s.ToDecimal() ?? defaultValue;
		}

		/// <summary>
		/// For foreign amounts, currency text is removed first. For example, "USD 1,234.50" becomes
		/// "1234.50" and parses as 1234.50. Local amounts go to ToDecimal as they are.
		/// </summary>
		public static decimal? ToAmount(this string s, bool isForeign)
		{
			s = s.RemoveCurrencySymbol(isForeign);
			return s.ToDecimal();
		}

		public static decimal ToAmount(this string s, bool isForeign, decimal defaultValue)
		{
			return s.ToAmount(isForeign) ?? defaultValue;
		}

		/// <summary>
		/// Returns null when the text does not parse or the value has more integer or fraction
		/// digits than the format allows.
		/// </summary>
		public static decimal? ToDecimal(this string s, string format)
		{
			var d = s.ToDecimal();

			if (!d.HasValue || !d.IsValidPrecision(format))
				return null;

			return d;
		}

		public static decimal? ToAmount(this string s, bool isForeign, string format)
		{
			s = s.RemoveCurrencySymbol(isForeign);
			return s.ToDecimal(format);
		}

		/// <summary>
		/// Keeps only digits, '.', '(', ')' and '-'. If nothing would remain, the original text is
		/// returned, so "abc" stays "abc" and fails to parse later.
		/// </summary>
		public static string RemoveCurrencySymbol(this string s, bool isForeign)
		{
			if (!isForeign)
				return s;

			var result = Regex.Replace(s, @"[^0-9.)(-]+", "");

			if (!string.IsNullOrEmpty(result))
				s = result;

			return s;
		}

		/// <summary>
		/// Parses the text and rejects values whose integer part is longer than 13 characters, then
		/// rounds to two places. For example, "12345.678" gives integer part "12345" (5 characters)
		/// and rounds to 12345.68. The sign is counted, so "-123" has length 4. decimal.Round uses
		/// round-half-to-even, so 2.345 becomes 2.34.
		/// </summary>
		public static decimal? FormatAndRoundDecimal(this string value)
		{
			if (!decimal.TryParse(value, NumberStyles.Any, null, out decimal parsedValue)) return null;

			if (decimal.Parse(parsedValue.ToString(CultureInfo.InvariantCulture).Split('.')[0]).ToString(CultureInfo.InvariantCulture).Length > 13) return null;

			return decimal.Round(parsedValue, 2);
		}

		/// <summary>
		/// Null or empty text is invalid. With a format, the parsed value must fit its precision.
		/// Without one, any text that parses as a decimal passes.
		/// </summary>
		public static bool IsValidDecimal(this string s, string format)
		{
			if (string.IsNullOrEmpty(s)) return false;

			if (!string.IsNullOrEmpty(format)) return s.ToDecimal().IsValidPrecision(format);

			return s.IsDecimal();
		}

		/// <summary>
		/// The format must contain digits.digits, such as "3.2", meaning at most 3 integer digits
		/// and 2 fraction digits. Trace for -123.45 and "3.2": the absolute value is 123.45, the
		/// integer part "123" has length 3, the fraction "0.45" has length 4 - 2 = 2, so the result
		/// is true. For 123.456 the fraction "0.456" gives 3, which fails.
		/// </summary>
		public static bool IsValidPrecision(this decimal? d, string format)
		{
			if (!d.HasValue)
				return false;

			Match m = Regex.Match(format, @"(?<before>[0-9]+)\.(?<after>[0-9]+)");

			if (m.Success == false)
				return false;

			//  Hack to allow negative numbers
			var v = Math.Abs(d.Value);

			// Compares the integer part's digit count with the "before" group. Because the
			// absolute value is used, a minus sign is not counted.
			var d1 = Math.Truncate(v);
			if (d1.ToString().Length > (m.Groups["before"].Value).ToInteger(0))
				return false;

			// Subtracting 2 removes the leading "0." from the fraction's text. A whole number
			// gives "0", so -1 always passes. Decimal keeps trailing zeros, so 1.500 counts as 3
			// fraction digits.
			return (v - d1).ToString().Length - 2 <= (m.Groups["after"].Value).ToInteger(0);
		}

		/// <summary>
		/// True only for non-empty text containing at least one character from the set at the end
		/// of the class.
		/// </summary>
		public static bool ContainsNonSwiftCharacters(this string s)
		{
			return !string.IsNullOrEmpty(s) && REGEX_NONSWIFTCHARACTERS.IsMatch(s);
		}

		/// <summary>
		/// Trims the code and ignores case, so " n " gives DefaultValue. Null, empty or unknown
		/// codes give null.
		/// </summary>
		public static InvoiceLayoutType? ToInvoiceLayout(this string s)
		{
			if (string.IsNullOrEmpty(s))
				return null;

			InvoiceLayoutType? rt;
			switch (s.Trim().ToUpper())
			{
				case "N":
					rt = InvoiceLayoutType.DefaultValue;
					break;
				case "S":
					rt = InvoiceLayoutType.Service;
					break;
				case "I":
					rt = InvoiceLayoutType.Item;
					break;
				case "P":
					rt = InvoiceLayoutType.Professional;
					break;
				case "T":
					rt = InvoiceLayoutType.TimeBilling;
					break;
				case "M":
					rt = InvoiceLayoutType.ItemAndService;
					break;
				default:
					rt = null;
					break;
			}

			return rt;
		}

		/// <summary>
		/// Same mapping as for invoice layouts, but there is no "T" case, so "T" gives null here.
		/// </summary>
		public static PurchaseLayoutType? ToPurchaseLayout(this string s)
		{
			if (string.IsNullOrEmpty(s))
				return null;

			PurchaseLayoutType? rt;
			switch (s.Trim().ToUpper())
			{
				case "N":
					rt = PurchaseLayoutType.DefaultValue;
					break;
				case "S":
					rt = PurchaseLayoutType.Service;
					break;
				case "I":
					rt = PurchaseLayoutType.Item;
					break;
				case "P":
					rt = PurchaseLayoutType.Professional;
					break;
				case "M":
					rt = PurchaseLayoutType.ItemAndService;
					break;
				default:
					rt = null;
					break;
			}

			return rt;
		}

		/// <summary>
		/// Matches exactly, without trimming. " 1" or any other text gives PayMethod.Undefined.
		/// </summary>
		public static PayMethod ToPayMethod(this string s)
		{
			switch (s)
			{
				case "1":
					return PayMethod.Cash;
				case "2":
					return PayMethod.Cheque;
				case "3":
					return PayMethod.ElectronicPayment;
				default:
					return PayMethod.Undefined;
			}
		}

		/// <summary>
		/// Case-sensitive and exact: "p" gives null.
		/// </summary>
		public static AllocationType? ToAllocationType(this string s)
		{
			switch (s)
			{
				case "P":
					return AllocationType.Percent;
				case "M":
					return AllocationType.Money;
				default:
					return null;
			}
		}

		/// <summary>
		/// The inverse of ToPayMethod. Undefined and any other value give "", so Cash maps to "1"
		/// and back to Cash.
		/// </summary>
		public static string ToImportString(this PayMethod p)
		{
			switch (p)
			{
				case PayMethod.Cash:
					return "1";
				case PayMethod.Cheque:
					return "2";
				case PayMethod.ElectronicPayment:
					return "3";
				default:
					return "";
			}
		}

		/// <summary>
		/// Trims and ignores case. "A" maps to DocumentAction.None, and unknown codes give null.
		/// </summary>
		public static DocumentAction? ToDeliveryType(this string s)
		{
			if (string.IsNullOrEmpty(s))
				return null;

			DocumentAction? rt;
			switch (s.Trim().ToUpper())
			{
				case "P":
					rt = DocumentAction.Print;
					break;
				case "E":
					rt = DocumentAction.Email;
					break;
				case "B":
					rt = DocumentAction.PrintAndEmail;
					break;
				case "A":
					rt = DocumentAction.None;
					break;
				default:
					rt = null;
					break;
			}

			return rt;
		}

		public static bool IsInRange(this string s, double min, double max)
		{
			if (!s.IsDouble())
				return false;

			if (s.ToDouble(double.MinValue) < min || s.ToDouble(double.MaxValue) > max)
				return false;

			return true;
		}

		/// <summary>
		/// Bounds are inclusive, so "10" is within 0 to 10. "10.0" is rejected because it is not an
		/// integer.
		/// </summary>
		public static bool IsInRange(this string s, int min, int max)
		{
			var v = s.ToInteger();
			if (!v.HasValue)
				return false;

			return (v.Value >= min && v.Value <= max);
		}

		/// <summary>
		/// A null or empty identifier returns null without scanning. Otherwise the first exact,
		/// case-sensitive match is returned.
		/// </summary>
		public static IAccount GetAccountByIdentifier(this IEnumerable<IAccount> accounts, string identifier)
		{
			return !string.IsNullOrEmpty(identifier) ? accounts.FirstOrDefault(x => x.Identifier == identifier) : null;
		}

		public static IAccount GetAccountById(this IEnumerable<IAccount> accounts, int? id)
		{
			return id == null ? null : accounts.FirstOrDefault(x => x.Id == id);
		}

		/// <summary>
		/// For example, "abcdef" with count 2 gives "abcd". A count equal to or larger than the
		/// length gives "", and a count of zero or less returns s unchanged.
		/// </summary>
		public static string RemoveFromEnd(this string s, int count)
		{
			if (count <= 0) return s;
			return count < s.Length ? s.Remove(s.Length - count) : "";
		}

		/// <summary>
		/// For example, "abcdef" with count 2 gives "ef". A count of zero or less, or one covering
		/// the whole string, returns s unchanged.
		/// </summary>
		public static string GetLastNCharacters(this string s, int count)
		{
			if (string.IsNullOrEmpty(s) || count <= 0 || count >= s.Length) return s;
			return s.Substring(s.Length - count);
		}

		/// <summary>
		/// Returns null when the service finds no default account setting for the type.
		/// </summary>
		public static int? GetDefaultAccountId(this ICompanyFile cf, DefaultAccountSettingType type)
		{
			var defAccountSetting = cf.DefaultAccountSettingsService.GetDefaultAccount(type);
			return defAccountSetting?.AccountId;
		}

		public static DateTime? LockPeriodDate(this ICompanyFile cf, IIntCompanyPreferences preferences)
		{
			// The lock date counts only when LockPeriods is on. Otherwise null means no lock
			// applies.
			return preferences.LockPeriods ? preferences.LockDate : null;
		}

		/// <summary>
		/// A null array matches everything. An empty array matches nothing. Otherwise the enum
		/// member's name must start with one of the given prefixes.
		/// </summary>
		public static bool StartsWith(this ImportExportAttributeName attr, params string[] startsWith)
		{
			if (startsWith == null)
				return true;

			var name = attr.ToString();

			return startsWith.Any(name.StartsWith);
		}

		/// <summary>
		/// Walks a dotted path such as "Address.City". The first segment is found on obj, each
		/// later segment on the value of the previous property, and the last property is set on its
		/// owner. A null intermediate value either throws or returns without setting anything,
		/// depending on suppressIntermediateObjNullError.
		/// </summary>
		public static void SetPropertyValue(this object obj, string propertyName, object value, bool suppressIntermediateObjNullError)
		{
			if (obj == null)
				throw new ArgumentException("Cannot set property value for null object", "obj");

			if (string.IsNullOrEmpty(propertyName))
				throw new ArgumentException("Cannot set value for empty property name", "propertyName");

			var target = obj;
			PropertyInfo prop = null;

			// The previous segment's property is read only when the loop moves to the next
			// segment, so the final property is set but never read.
			foreach (string relativeName in propertyName.Split('.'))
			{
				if (prop != null)
				{
					target = prop.GetValue(target, null);

					if (target == null)
					{
						if (!suppressIntermediateObjNullError)
							throw new ArgumentException("Null intermediate object: " + relativeName);
						return;
					}
				}

				// When the type itself does not expose the property, the interfaces are searched
				// in order and the first one that has it wins.
				prop = target.GetType().GetProperty(relativeName);
				if (prop == null)
				{
					// It might be a property defined in an interface
					foreach (var interfaceType in target.GetType().GetInterfaces())
					{
						prop = interfaceType.GetProperty(relativeName);
						if (prop != null)
							break;
					}

					if (prop == null)
						throw new ArgumentException("Property does not exist: " + propertyName, "propertyName");
				}
			}

			// value must be assignable to the property's type, otherwise SetValue throws.
			prop.SetValue(target, value, null);
		}

		public static void SetPropertyValue(this object obj, string propertyName, object value)
		{
			obj.SetPropertyValue(propertyName, value, false);
		}

		/// <summary>
		/// The index is incremented before each test, so the first element is 0. The result is -1
		/// when nothing matches or the sequence is empty.
		/// </summary>
		public static int FirstIndexOf<T>(this IEnumerable<T> sequence, Predicate<T> filter)
		{
			var index = -1;

			foreach (T x in sequence)
			{
				index++;
				if (filter(x)) return index;
			}

			return -1;
		}

		public static bool HasMoreThanOneItem<T>(this IEnumerable<T> sequence)
		{
			return sequence.HasMoreThanOneItem(x => true);
		}

		/// <summary>
		/// Enumeration stops at the second match, so only as much of the sequence is read as
		/// needed.
		/// </summary>
		public static bool HasMoreThanOneItem<T>(this IEnumerable<T> sequence, Predicate<T> filter)
		{
			var count = 0;

			foreach (var unused in sequence.Where(x => filter(x)))
			{
				count++;
				if (count > 1)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Removes only the first matching item.
		/// </summary>
		public static bool RemoveItem<T>(this IList<T> list, Predicate<T> filter)
		{
			var index = list.FirstIndexOf(filter);
			if (index >= 0)
			{
				list.RemoveAt(index);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Iterates from the end, so RemoveAt does not shift the indices still to be visited. For
		/// example, {1,2,2,3} with x == 2 becomes {1,3}.
		/// </summary>
		public static bool RemoveItems<T>(this IList<T> list, Predicate<T> filter)
		{
			var count = 0;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (filter(list[i]))
				{
					list.RemoveAt(i);
					count++;
				}
			}

			return count > 0;
		}

		/// <summary>
		/// Since &amp;&amp; binds tighter than ||, the card matches when either Name or CompanyName
		/// equals lastOrCompanyName and Name2 equals firstName. A null name on either side is
		/// treated as "".
		/// </summary>
		public static bool NameMatched(this ICard card, string lastOrCompanyName, string firstName)
		{
			if (card == null) return false;

			return card.Name == lastOrCompanyName && (card.Name2 ?? "") == (firstName ?? "") || card.CompanyName == lastOrCompanyName && (card.Name2 ?? "") == (firstName ?? "");
		}

		/// <summary>
		/// Copies six contact fields from src onto target. If either is null, target is returned
		/// untouched.
		/// </summary>
		public static IContactLog CloneFrom(this IContactLog target, IContactLog src)
		{
			if (src == null || target == null)
				return target;
			target.CardId = src.CardId;
			target.ContactDate = src.ContactDate;
			target.ContactName = src.ContactName;
			target.ElapseTime = src.ElapseTime;
			target.NextContactDate = src.NextContactDate;
			target.Notes = src.Notes;
			return target;
		}

		public static IEmployeePayrollDetails GetAUEmployeePayrollDetails(this ICard card, ICompanyFile companyFile)
		{
			if (card == null || companyFile == null)
				return null;

			// A new payroll details service is created on every call.
			var service = companyFile.Application.CreateService<VALNEVIK.Huxley.API.Services.PayrollAU.IEmployeePayrollDetailsService>(companyFile);
			return service.GetEmployeePayrollDetailsByEmployee(card.Id);
		}

		public static string GetName(this ICard card)
		{
			if (card == null)
				return "";

			// Individuals give Name, a space, then Name2. A null Name2 still leaves the trailing
			// space.
			if (card.IsIndividual)
				return card.Name + " " + card.Name2;
			return card.CompanyName;
		}

		public static decimal GetBalanceDue(this IPurchaseEvent entity)
		{
			if (entity == null)
				return decimal.Zero;
			// Amount plus effective tax minus the amount paid so far. For example, 100 + 10 - 40 =
			// 70.
			return entity.Amount.Value + entity.EffectiveTaxAmount.Value - entity.PaidToDate.Value;
		}

		public static decimal GetBalanceDue(this ISaleEvent entity)
		{
			if (entity == null)
				return decimal.Zero;
			return entity.Amount.Value + entity.EffectiveTaxAmount.Value - entity.PaidToDate.Value;
		}

		public static Tuple<decimal, DateTime?> GetUpcomingScheduleInfo(this IList<IInvoicePaymentSchedule> paymentSchedules)
		{
			if (paymentSchedules == null || paymentSchedules.Count == 0)
				return new Tuple<decimal, DateTime?>(decimal.Zero, null);

			// Takes the lowest-numbered installment that is unpaid or partly paid. It returns that
			// installment's outstanding amount, such as 50 receivable - 20 received = 30, with its
			// due date.
			var ips = (from ps in paymentSchedules
					   where ps.ScheduleStatus == InvoicePaymentScheduleStatus.Unpaid || ps.ScheduleStatus == InvoicePaymentScheduleStatus.Partial
					   orderby ps.InstallmentNumber
					   select ps).FirstOrDefault();
			if (ips == null)
				return new Tuple<decimal, DateTime?>(decimal.Zero, null);
			return new Tuple<decimal, DateTime?>(ips.ReceivableAmount - ips.ReceivedAmount, ips.DueDate);
		}

		public static decimal GetForeignBalanceDue(this ISaleEvent entity)
		{
			// Returns zero when there is no foreign amount. Otherwise it uses the foreign amount,
			// the foreign tax and the foreign amount paid.
			if (entity == null || !entity.AmountForeign.HasValue)
				return decimal.Zero;
			return entity.AmountForeign.Value + entity.EffectiveTaxAmountForeign - entity.PaidToDateForeign;
		}

		public static decimal GetBalanceDue(this ISaleOrder entity)
		{
			// The null-conditional check covers both a null entity and a null Amount.
			if (entity?.Amount == null)
				return decimal.Zero;
			return entity.Amount.Value + entity.EffectiveTaxAmount.Value - entity.PaidToDate.Value;
		}

		public static decimal GetForeignBalanceDue(this ISaleOrder entity)
		{
			if (entity == null || !entity.AmountForeign.HasValue)
				return decimal.Zero;
			return entity.AmountForeign.Value +
				   entity.EffectiveTaxAmountForeign -
				   entity.PaidToDateForeign;
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
		{
			return list == null || !list.Any();
		}

		public static IEnumerable<ImportExportAttribute> GetImportExportAttributes(this Type t)
		{
			// Gathers attributes from public properties and from the type itself. Inherited
			// attributes are not included. Union drops duplicates, and attribute equality compares
			// field values, so identical attributes collapse into one.
			return t.GetProperties().SelectMany(p => p.GetCustomAttributes(typeof(ImportExportAttribute), false))
				.Union(t.GetCustomAttributes(typeof(ImportExportAttribute), false))
				.Cast<ImportExportAttribute>();
		}

		public static IEnumerable<IImportExportPropertyInfo> UpdateIsMandatory(this IEnumerable<IImportExportPropertyInfo> items, Predicate<IImportExportPropertyInfo> isMandatory)
		{
			// The projection is lazy. The predicate runs, and new copies are built, each time the
			// result is enumerated.
			return items.Select(p => new ImportExportPropertyInfo(p)
			{
				IsMandatory = isMandatory.Invoke(p)
			});
		}

		public static void Add(this IList<IValidationResult> results, ValidationCodes code)
		{
			results.Add(new ValidationResult(code, Severity.Error));
		}

		public static void Add(this IList<IValidationResult> results, ValidationCodes code, Severity severity)
		{
			// Created with Error first, then the initializer replaces it with the given severity.
			results.Add(new ValidationResult(code, Severity.Error)
			{
				Severity = severity
			});
		}

		public static void AddRange(this IList<IValidationResult> results, IEnumerable<ValidationCodes> codes)
		{
			foreach (var code in codes)
				results.Add(new ValidationResult(code, Severity.Error));
		}

		public static void AddRange(this IList<IValidationResult> results, IEnumerable<ValidationCodes> codes, Severity severity)
		{
			foreach (var code in codes)
				results.Add(new ValidationResult(code, Severity.Error)
				{
					Severity = severity
				});
		}

		public static void AppendParameter(this IValidationResult validationResult, object parameter)
		{
			if (validationResult == null)
				return;

			if (validationResult.Parameters == null)
			{
				// The first parameter gets a one-element array. Later calls copy the existing
				// array into a new one with the parameter added at the end.
				validationResult.Parameters = new[] { parameter };
				return;
			}

			var l = new List<object>(validationResult.Parameters) { parameter };
			validationResult.Parameters = l.ToArray();
		}

		internal static void SetErrorCode(this ImportRuleArgs e, ValidationCodes code)
		{
			if (e == null) return;
			// Sets both code and severity, so any earlier result code is replaced.
			e.Result.Code = code;
			e.Result.Severity = Severity.Error;
		}

		internal static void SetWarningCode(this ImportRuleArgs e, ValidationCodes code)
		{
			if (e == null) return;
			e.Result.Code = code;
			e.Result.Severity = Severity.Warning;
		}

		public static bool IsTypeOf(this ITaxCode taxCode, params TaxCodeType[] types)
		{
			// A null type list or a null tax code gives false.
			return types != null && taxCode != null && types.Contains(taxCode.CodeType);
		}

		public static IList<T> ToList<T>(this IEnumerable<T> e, int minimumCount)
		{
			// Pads with default(T) up to minimumCount but never truncates. For example, {a} with 3
			// gives {a, null, null}, and a null sequence gives only defaults.
			var ret = e == null ? new List<T>() : e.ToList();
			for (var i = ret.Count; i < minimumCount; i++)
				ret.Add(default(T));
			return ret;
		}

		/// <summary>
		/// Built once and shared by every call to ContainsNonSwiftCharacters.
		/// </summary>
		private static readonly Regex REGEX_NONSWIFTCHARACTERS = new Regex("[&\\[\\]!#\\$%\\*;=@<>\\\\_\\{\\}\\^~`]");
    }
}
