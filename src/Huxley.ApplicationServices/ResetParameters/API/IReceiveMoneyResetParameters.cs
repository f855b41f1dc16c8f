namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a ReceiveMoney container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface IReceiveMoneyResetParameters
    {
        int ActionId { get; set; }
        int? AccountId { get; set; }
    }
}
