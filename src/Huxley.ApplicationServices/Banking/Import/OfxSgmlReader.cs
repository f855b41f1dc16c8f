using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Reads an OFX 1 (SGML) statement. Past its header lines ("OFXHEADER:100", "DATA:OFXSGML", ...) the body is SGML in which
    /// an element with a value need not be closed ("&lt;TRNAMT&gt;-45.50"); it is read into the same tree as an OFX 2 file.
    /// </summary>
    internal class OfxSgmlReader : OfxXmlReader
    {
        public OfxSgmlReader(Stream data, IList<IStatementImportResult> results) : base(data, results)
        {
        }

        protected override XElement Load()
        {
            var text = new StreamReader(_data).ReadToEnd();
            var body = new XElement("SGML");
            var open = new Stack<XElement>();
            open.Push(body);
            foreach (var token in text.Split('<').Skip(1))
            {
                var end = token.IndexOf('>');
                var name = end > 0 ? token.Substring(0, end).Trim().ToUpperInvariant() : string.Empty;
                if (name.Length == 0 || name.StartsWith("?", StringComparison.Ordinal) || name.StartsWith("!", StringComparison.Ordinal))
                {
                    continue;
                }
                var value = WebUtility.HtmlDecode(token.Substring(end + 1).Trim());
                if (name.StartsWith("/", StringComparison.Ordinal))
                {
                    // Closes the open element of that name and any left open within it; the close of an element with a value is ignored.
                    name = name.Substring(1);
                    if (open.Any(e => e.Name.LocalName == name))
                    {
                        while (open.Pop().Name.LocalName != name)
                        {
                        }
                    }
                }
                else if (value.Length > 0)
                {
                    open.Peek().Add(new XElement(name, value));
                }
                else
                {
                    var aggregate = new XElement(name);
                    open.Peek().Add(aggregate);
                    open.Push(aggregate);
                }
            }
            return body;
        }
    }
}
