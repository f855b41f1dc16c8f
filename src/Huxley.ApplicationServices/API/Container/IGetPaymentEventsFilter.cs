namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>What the payments to link a document to are searched by; the new stack reads it.</summary>
    public interface IGetPaymentEventsFilter
    {
    }
}
