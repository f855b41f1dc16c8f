namespace VALNEVIK.Huxley.ApplicationServices.ResetParameters.API
{
    /// <summary>
    /// What a ReceiveItems container starts from when it is reset: the card, the record it is loaded from and how.
    /// </summary>
    public interface IReceiveItemsResetParameters
    {
        int ReferenceId { get; set; }
        object ReferenceObject { get; set; }
    }
}
