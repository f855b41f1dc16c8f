// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.PayrollNZ): the New Zealand employee payments, as the NZ payroll add-on hands them in.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollNZ
{
    public interface INZEmployeePaymentEventService : IBusinessObjectService<INZEmployeePaymentEvent>
    {
        /// <summary>Records the payments; each is given back with the id it had in the add-on.</summary>
        IEnumerable<Tuple<int, INZEmployeePaymentEvent>> InsertNZEmployeePaymentEvents(IEnumerable<INZEmployeePaymentEvent> employeePaymentEvents);
    }
}
