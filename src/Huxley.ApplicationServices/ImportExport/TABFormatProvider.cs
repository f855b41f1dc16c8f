/*
 * Converts between a line of tab-separated text and its list of fields. DecodeLine splits on tabs
 * and turns each literal \r\n escape back into Environment.NewLine. EncodeLine escapes newlines
 * the same way in reverse, joins the fields with tabs and ends the line with \r\n. Any exception
 * in either direction is rethrown as a HuxleyApplicationException with the Unknown code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    public class TABFormatProvider : IDataFormatProvider
    {
        #region IDataFormatProvider Members

        /// <summary>
        /// Decodes the line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public IList<string> DecodeLine(string line)
        {
            if (string.IsNullOrEmpty(line)) return new List<string>();

            try
            {
                return new List<string>(line.Split('\t').Select(a => a.Replace(@"\r\n", Environment.NewLine)).ToArray());
            }
            catch (Exception ex)
            {
                throw new HuxleyApplicationException(ExceptionCodes.Unknown, ex);
            }
        }

        /// <summary>
        /// Encodes the line.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public string EncodeLine(IList<string> list)
        {
            var sb = new StringBuilder();
            try
            {
                foreach (var item in list)
                {
                    sb.AppendFormat("\t{0}", item.Replace(Environment.NewLine, @"\r\n"));
                }
            
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                    // Each item was prefixed with a tab, so starting at index 1 drops the first
                    // tab. Example: ["a", "b"] builds "\ta\tb\r\n" and returns "a\tb\r\n".
                    return sb.ToString(1, sb.Length - 1);
                }
                
                // An empty list produces only the line terminator.
                return "\r\n";
            }
            catch (Exception ex)
            {
                throw new HuxleyApplicationException(ExceptionCodes.Unknown, ex);
            }
        }

        #endregion
    }
}
