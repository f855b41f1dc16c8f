// Stand-in for the business layer's infrastructure (VALNEVIK.Huxley.BusinessLayer.Infrastructure).
namespace VALNEVIK.Huxley.BusinessLayer.Infrastructure
{
    /// <summary>An equity account whose balance a profit split may allocate.</summary>
    public interface IHaveProfitSplit
    {
        int AccountRecordId { get; set; }
        decimal? CurrentBalance { get; set; }
    }
}
