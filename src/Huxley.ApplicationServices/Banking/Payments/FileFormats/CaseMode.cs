/*
 * Names upper, lower and mixed case options, valued 0 to 2.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
	public enum CaseMode
	{
		Upper,
		Lower,
		MixedCase
	}
}
