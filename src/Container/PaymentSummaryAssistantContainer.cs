/*
 * Serializable data holder for the payment summary assistant. It carries the payroll year, the
 * session, the electronic reporting specification and its template, rule descriptor sets for each
 * part of the summary, the employee and reportable employer summaries, and new provider details.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PaymentSummaryAssistantContainer : IPaymentSummaryAssistantContainer
    {
        /// <summary>
        /// PayrollYear and the six rule sets have internal setters, so only code in this assembly
        /// can fill them, while any caller can set the remaining properties.
        /// </summary>
        public int PayrollYear { get; internal set; }
        public IPaymentSummarySession PaymentSummarySession { get; set; }
        public IElectronicReportingSpecification ElectronicReportingSpecification { get; set; }
        public IElectronicReportingSpecificationDataTemplate ElectronicReportingSpecificationDataTemplate { get; set; }

        public IEnumerable<IBusinessRuleDescriptor> PaymentSummaryCompanyDetailsRules { get; internal set; }
        public IEnumerable<IBusinessRuleDescriptor> PaymentSummaryCompanyContactDetailsRules { get; internal set; }
        public IEnumerable<IBusinessRuleDescriptor> ReportableEmployeePaymentSummaryFieldRules { get; internal set; }
        public IEnumerable<IBusinessRuleDescriptor> EmployeePaymentSummaryRules { get; internal set; }
        public IEnumerable<IBusinessRuleDescriptor> PaymentSummaryProviderRules { get; internal set; }
        public IEnumerable<IBusinessRuleDescriptor> PaymentSummaryProviderContactRules { get; internal set; }

        public IEnumerable<IEmployeePaymentSummary> EmployeePaymentSummaries { get; set; }
        public IEnumerable<IReportableEmployerPaymentSummary> ReportableEmployerPaymentSummaries { get; set; }
        public IPaymentSummaryProviderDetails NewProviderDetails { get; set; }
        public IPaymentSummaryProviderContactDetails NewProviderContactDetails { get; set; }
        public bool IsFirstRun { get; set; }
    }
}
