/*
 * Names five layout kinds, valued 0 to 4 in declaration order.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Core
{
	public enum UILayoutType
	{
		Service,
		Item,
		Professional,
		TimeBilling,
		Miscellaneous
	}
}
