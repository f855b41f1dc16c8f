using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Holds the control information to map &lt;super ana code&gt; to &lt;EPR Pay Item&gt; in payment summary.
    /// </summary>
    [Serializable]
    public class LinkSuperannuationCategoriesContainer : ILinkSuperannuationCategoriesContainer
    {
        public IElectronicReportingSpecification ElectronicReportingSpecification { get; set; }

        /// <summary>
        /// Contains the Pay Summary Financial Year.
        /// </summary>
        public IPaymentSummarySession PaymentSummarySession { get; set; }

        /// <summary>
        /// Contains the template data for Pay Summary Assistant.
        /// </summary>
        public IElectronicReportingSpecificationDataTemplate ElectronicReportingSpecificationDataTemplate { get; set; }


        /// <summary>
        /// The setter is internal, so only code in this assembly, such as the container service
        /// when it builds the composite, can fill this list.
        /// </summary>
        public IEnumerable<ISuperannuationPayrollCategorySummary> SuperannuationPayrollCategories { get; internal set; }

    }
}
