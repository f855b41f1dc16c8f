/*
 * Holds one activity slip with the provider card, customer card, job, activity and wages payroll
 * category it refers to, plus a next event id.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivitySlipContainer : IObjectContainer
    {
        string NextEventId { get; set; }
        IActivitySlip ActivitySlip { get; set; }
        ICard ProviderCard { get; set; }
        IJob Job { get; set; }
        ICard Customer { get; set; }
        IActivity Activity { get; set; }
        IWagesPayrollCategory WagesPayrollCategory { get; set; }
    }
}
