/*
 * Splits one text line into fields and joins fields back into a line.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
	public interface IDataFormatProvider
	{
		IList<string> DecodeLine(string line);
		string EncodeLine(IList<string> list);
	}
}
