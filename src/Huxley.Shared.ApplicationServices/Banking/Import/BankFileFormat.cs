/*
 * Lists bank file formats, with Unknown as the last value.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
	internal enum BankFileFormat
	{
		OFX_SGML,
		OFX_XML,
		QIF,
		OFC,
		CSV,
		Unknown
	}
}
