/*
 * Names three import actions, valued 0 to 2 in declaration order.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
	public enum ImportAction
	{
		General,
		Insert,
		Update
	}
}
