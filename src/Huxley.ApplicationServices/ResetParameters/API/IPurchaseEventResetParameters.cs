using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a PurchaseEvent container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface IPurchaseEventResetParameters
    {
        int? CardId { get; set; }
        int ReferenceId { get; set; }
        object ReferenceObject { get; set; }
        LayoutType SessionLayout { get; set; }
        PurchaseBillLoadAction PurchaseBillLoadAction { get; set; }
    }
}
