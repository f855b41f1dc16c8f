/*
 * Holds an electronic reporting specification, its payment summary session and data template, and
 * a get-only list of superannuation payroll category summaries to link against the template.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ILinkSuperannuationCategoriesContainer : IObjectContainer
    {
        IElectronicReportingSpecification ElectronicReportingSpecification { get; set; }
        IPaymentSummarySession PaymentSummarySession { get; set; }
        IElectronicReportingSpecificationDataTemplate ElectronicReportingSpecificationDataTemplate { get; set; }
        IEnumerable<ISuperannuationPayrollCategorySummary> SuperannuationPayrollCategories { get; }
    }
}
