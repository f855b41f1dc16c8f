// Stand-in for the product's text resources (VALNEVIK.Huxley.Core).

namespace VALNEVIK.Huxley.Core
{
    public static class Languages
    {
        public const string EmployeePaymentEventService_StatementDateText = "Pay {0}";
    }
}
