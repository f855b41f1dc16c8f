namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>Where a business registering for e-invoicing is.</summary>
    public class Location
    {
        public string State { get; set; }

        public string Postcode { get; set; }
    }
}
