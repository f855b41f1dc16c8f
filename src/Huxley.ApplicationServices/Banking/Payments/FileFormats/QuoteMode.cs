/*
 * Names when quoting applies: always, or optional on read, write or both.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
	public enum QuoteMode
	{
		AlwaysQuoted,
		OptionalForRead,
		OptionalForWrite,
		OptionalForBoth
	}
}
