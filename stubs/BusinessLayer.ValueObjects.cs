// Stand-in for the business layer's value objects (VALNEVIK.Huxley.BusinessLayer.ValueObjects).
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.ValueObjects
{
    public class AddressVO : IAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone01 { get; set; }
        public string Phone02 { get; set; }
        public string Phone03 { get; set; }
        public string Fax { get; set; }
        public string WebAddress { get; set; }
        public string Salutation { get; set; }
        public string ContactName { get; set; }
    }
}
