/*
 * Names whether multiline values are allowed for read, write, both or neither.
 */
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
	public enum MultilineMode
	{
		AllowForBoth,
		AllowForRead,
		AllowForWrite,
		NotAllow
	}
}
