/*
 * Holds one activity with its time billing task registers for the current year, for the previous
 * year and as a list, plus a unit description and a flag for deleting registers.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivityDetailContainer : IObjectContainer
    {
        ITimeBillingTaskRegisters CurrentYearTimeBillingTaskRegisters { get; }
        ITimeBillingTaskRegisters PreviousYearTimeBillingTaskRegisters { get; }
        IActivity Activity { get; set; }
        bool IsDeleteRegisters { get; set; }
        IEnumerable<ITimeBillingTaskRegisters> TimeBillingTaskRegistersList { get; set; }
        string UnitDescription { get; set; }
    }
}
