/*
 * Spend money entered as one line, with a line description and Text01.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface ISpendMoneyHelperObject : ISimpleTransferSingleLineHelperObject
    {
        string LineDescription { get; set; }
        string Text01 { get; set; }
    }
}
