namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>A message posted to the e-invoicing access point (APP): an invoice or a response to one.</summary>
    public interface IEInvoiceSendPayload
    {
        string ToJson();
    }
}
