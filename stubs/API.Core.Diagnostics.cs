// Stand-in for the product's API model (VALNEVIK.Huxley.API.Core.Diagnostics): the business rule values policy a company file carries.
namespace VALNEVIK.Huxley.API.Core.Diagnostics
{
    public interface IBRVPolicy
    {
    }
}
