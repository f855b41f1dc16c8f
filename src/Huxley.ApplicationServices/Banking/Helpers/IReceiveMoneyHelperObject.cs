/*
 * Receive money entered as one line, with a line description.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    public interface IReceiveMoneyHelperObject : ISimpleTransferSingleLineHelperObject
    {
        string LineDescription { get; set; }
    }
}
