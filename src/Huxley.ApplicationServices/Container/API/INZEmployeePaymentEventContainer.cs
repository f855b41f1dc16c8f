/*
 * Holds NZ employee payment events as one replaceable sequence.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface INZEmployeePaymentEventContainer : IObjectContainer
    {
        IEnumerable<INZEmployeePaymentEvent> NZEmployeePaymentsEvents { get; set; }
    }
}
