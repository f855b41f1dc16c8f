/*
 * Names four length rules, from exact to variable, valued 0 to 3.
 */
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
	public enum FixedMode
	{
		ExactLength,
		AllowMoreChars,
		AllowLessChars,
		AllowVariableLength
	}
}
