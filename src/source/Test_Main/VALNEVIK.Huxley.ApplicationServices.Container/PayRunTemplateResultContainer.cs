using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using IPayRunTemplateResultContainer = VALNEVIK.Huxley.ApplicationServices.Container.API.IPayRunTemplateResultContainer;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    // The values here are persisted in serialised form so the object graph must only contain primitive
    // types or serialisable microcontainers. Recheck all properties if you need to change something here.
    public class PayRunTemplateResultContainer : IPayRunTemplateResultContainer
    {
        /// <summary>
        /// Persisted with the container, so each template in the list must stay serialisable.
        /// </summary>
        public IList<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }

        /// <summary>
        /// Set by the operation to tell the caller that the SG amount needs checking for an
        /// employee under eighteen.
        /// </summary>
        public bool NeedCheckSGAmountForUnderEighteenEmployee { get; set; }
    }
}
