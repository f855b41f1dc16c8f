// Stand-in for the product's API model of accounts by kind (VALNEVIK.Huxley.API.Entities.Account and below).
namespace VALNEVIK.Huxley.API.Entities.Account
{
    public interface IAccount : VALNEVIK.Huxley.API.Entities.IAccount
    {
    }
}

namespace VALNEVIK.Huxley.API.Entities.Account.Bank
{
    public interface IBank : IAccount
    {
    }
}

namespace VALNEVIK.Huxley.API.Entities.Account.Expense
{
    public interface IExpense : IAccount
    {
    }
}
