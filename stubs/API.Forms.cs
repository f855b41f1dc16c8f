// Stand-in for the product's API model (VALNEVIK.Huxley.API.Forms): the payment details printed on forms.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Forms
{
    public interface IFormPaymentSettings : IBusinessObject
    {
        string AccountName { get; set; }
        string BankNumber { get; set; }
        string AccountNumber { get; set; }
    }
}
