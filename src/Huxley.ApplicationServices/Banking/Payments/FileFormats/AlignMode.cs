/*
 * Names three alignments, left, center and right, valued 0 to 2.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats
{
	public enum AlignMode
	{
		Left,
		Center,
		Right
	}
}
