/*
 * Treats a date string that starts with "*" as a 13-period date and strips that marker. The check
 * parses the rest only so that text which is not a date throws. The Get13PeriodDate overloads
 * return either the parsed date or the string without its marker.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    public static class ThirteenPeriodDateChecker
    {
        public static bool IsDateIs13Period(string strDate) {
            if (strDate.Substring(0, 1) == "*")
            {
                // The parsed value is thrown away; this call only makes an unparsable date throw a
                // FormatException.
                DateTime.Parse(strDate.Substring(1, (strDate.Length - 1)));
                return true;
            }
            return false;
        }

        public static void Get13PeriodDate(string strDate, out DateTime dt13PeriodDate) {
            if (strDate.Substring(0, 1) == "*")
            {
                dt13PeriodDate = DateTime.Parse(strDate.Substring(1, (strDate.Length - 1)));
            }
            else
            {
                dt13PeriodDate = DateTime.Parse(strDate);
            }
        }

        public static void Get13PeriodDate(string strDate, out string str13PeriodDate)
        {
            if (strDate.Substring(0, 1) == "*")
            {
                str13PeriodDate = strDate.Substring(1, (strDate.Length - 1));
            }
            else
            {
                str13PeriodDate = strDate;
            }
        }
    }
}
