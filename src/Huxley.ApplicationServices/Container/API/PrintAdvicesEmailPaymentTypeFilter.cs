namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Which payments' advices the print advices screen lists (numbered as its payment types).</summary>
    public enum PrintAdvicesEmailPaymentTypeFilter
    {
        PayBills = 0,
        SpendMoney = 1,
        CreditRefunds = 2
    }
}
