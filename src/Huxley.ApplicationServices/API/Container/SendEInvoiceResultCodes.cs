namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>How sending an e-invoice ended; a result that nothing went wrong with keeps the first value.</summary>
    public enum SendEInvoiceResultCodes
    {
        Success,
        InvoiceContainerInvalid,
        InvoiceIdInvalid,
        InvoiceDoesNotExist,
        InvoicePayloadNotCreated,
        PayloadinvalidDetailsMissing,
        RaydiantUnableToProcess
    }
}
