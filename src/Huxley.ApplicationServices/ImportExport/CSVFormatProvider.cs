using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    /// <summary>
    /// Provides methods to decode and encode csv and txt files.
    /// </summary>
    public class CSVFormatProvider : IDataFormatProvider
    {
        /// <summary>
        /// Decodes each line of string data in string format to list of string.
        /// </summary>
        /// <param name="line">Raw data in csv format.</param>
        /// <returns>A list of strings.</returns>
        public IList<string> DecodeLine(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return new List<string>();
            }

            try
            {
                List<string> strList = new List<string>();
                int left = 0;
                int right = 0;

                // The added comma ends the last field, so every IndexOf below finds a delimiter.
                // "a,\"b,c\",d" yields a, b,c and d, and "a," yields a and an empty field.
                line += ",";
                while (left < line.Length)
                {
                    // A quoted field ends only at a quote directly followed by a comma. Without
                    // one, IndexOf returns -1, Substring throws, and the error is rewrapped below.
                    if (line[left] == '\"')
                    {
                        left++;
                        right = line.IndexOf("\",", left, StringComparison.CurrentCulture);
                        strList.Add(line.Substring(left, right - left));
                        left = right + 2;
                    }
                    else
                    {
                        right = line.IndexOf(",", left, StringComparison.CurrentCulture);
                        strList.Add(line.Substring(left, right - left));
                        left = right + 1;
                    }
                }

                // Reverses EncodeLine, which writes line breaks as the literal text \r\n.
                strList = strList.Select((a) => a.Replace("\\r\\n", Environment.NewLine)).ToList();
                return strList;
            }
            catch (Exception e)
            {
                throw new HuxleyApplicationException(ExceptionCodes.ValidationCannotAddChildContactCardAsExistingAssociatedCompany, e);
            }
        }

        /// <summary>
        /// Encodes list of string data to csv format string.
        /// </summary>
        /// <param name="list">List of strings to be encoded to csv format string.</param>
        /// <returns>A csv format string.</returns>
        public string EncodeLine(IList<string> list)
        {
            var encodedList = new StringBuilder();

            try
            {
                // Every field gets a leading comma, and the first one is cut off below. Fields
                // containing a comma are wrapped in quotes. A null item throws and is rewrapped.
                foreach (var item in list)
                {
                    if (item.Contains(","))
                    {
                        encodedList.AppendFormat(",\"{0}\"", item.Replace(Environment.NewLine, @"\r\n"));
                    }
                    else
                    {
                        encodedList.AppendFormat(",{0}", item.Replace(Environment.NewLine, @"\r\n"));
                    }
                }

                if (encodedList.Length != 0)
                {
                    encodedList.Append("\r\n"); // New Line
                    // Drops the first leading comma, so ["a","b,c"] becomes a,"b,c" followed by
                    // \r\n.
                    return encodedList.ToString(1, encodedList.Length - 1);
                }

                // An empty list still yields a line break.
                return "\r\n";
            }
            catch (Exception e)
            {
                throw new HuxleyApplicationException(ExceptionCodes.ValidationCannotAddChildContactCardAsExistingAssociatedCompany, e);
            }
        }
    }
}
