/*
 * Declares the payment summary assistant container: a read-only payroll year, the session, and the
 * electronic reporting specification with its data template. It also holds read-only rule
 * descriptors for each group of fields, the employee and reportable employer summaries, and new
 * provider details.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPaymentSummaryAssistantContainer : IObjectContainer
    {
        int PayrollYear { get; }
        IPaymentSummarySession PaymentSummarySession { get; set; }
        IElectronicReportingSpecification ElectronicReportingSpecification { get; set; }
        IElectronicReportingSpecificationDataTemplate ElectronicReportingSpecificationDataTemplate { get; set; }
        /// <summary>
        /// Six rule sets, all read-only, one each for company details, company contact, reportable
        /// employee fields, employee summaries, provider and provider contact.
        /// </summary>
        IEnumerable<IBusinessRuleDescriptor> PaymentSummaryCompanyDetailsRules { get; }
        IEnumerable<IBusinessRuleDescriptor> PaymentSummaryCompanyContactDetailsRules { get; }
        IEnumerable<IBusinessRuleDescriptor> ReportableEmployeePaymentSummaryFieldRules { get; }
        IEnumerable<IBusinessRuleDescriptor> EmployeePaymentSummaryRules { get; }
        IEnumerable<IBusinessRuleDescriptor> PaymentSummaryProviderRules { get; }
        IEnumerable<IBusinessRuleDescriptor> PaymentSummaryProviderContactRules { get; }
        IEnumerable<IEmployeePaymentSummary> EmployeePaymentSummaries { get; set; }
        IEnumerable<IReportableEmployerPaymentSummary> ReportableEmployerPaymentSummaries { get; set; }
        IPaymentSummaryProviderDetails NewProviderDetails { get; set; }
        IPaymentSummaryProviderContactDetails NewProviderContactDetails { get; set; }
        bool IsFirstRun { get; set; }
    }
}
