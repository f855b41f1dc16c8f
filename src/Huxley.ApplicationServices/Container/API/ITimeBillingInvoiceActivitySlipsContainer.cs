using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>An activity slip as the time billing invoice screen adjusts or bills it.</summary>
    public interface ITimeBillingInvoiceActivitySlipsContainer
    {
        IActivitySlipSummary ActivitySlip { get; set; }
        decimal TemporaryUnit { get; set; }
        decimal BillInDollar { get; set; }
        decimal CalculatedAdjustmentCount { get; set; }
        decimal CalculatedAdjustmentAmount { get; set; }
    }
}
