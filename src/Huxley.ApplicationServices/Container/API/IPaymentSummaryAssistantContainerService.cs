/*
 * Declares the payment summary assistant service. Four of its Save steps take the session and the
 * specification data template and return an updated assistant container, while other calls fetch
 * employee data or calculate reportable amounts by session id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPaymentSummaryAssistantContainerService : IObjectContainerBusinessService<IPaymentSummaryAssistantContainer>
    {
        /// <summary>
        /// This is the only Save step with an extra bool, prepareNewProviderDetails.
        /// </summary>
        IPaymentSummaryAssistantContainer SavePaymentSetupCompanyDetailsData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate, bool prepareNewProviderDetails);
        IPaymentSummaryAssistantContainer SavePaymentSetupProviderDetailsData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate);
        /// <summary>
        /// Takes the count of new references wanted.
        /// </summary>
        List<IStandardPaymentSummaryFieldPayrollCategoryRef> GetNewStandardPaymentSummaryFieldPayrollCategoryRef(int numberOfNewCategoryRef);
        IPaymentSummaryAssistantContainer SavePaymentSummarySetupData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate);
        IPaymentSummaryAssistantContainer SavePaymentSummarySetupFieldsData(IPaymentSummarySession paymentSummarySession, IElectronicReportingSpecificationDataTemplate electronicReportSpecDataTemplate);
        IPaymentSummaryAssistantContainer GetEmployeePaymentSummaryData(int paymentSessionId);
        IEnumerable<IReportableEmployerPaymentSummary> CalculateGeneratedAmounts(int paymentSummarySessionId);
        IEnumerable<IReportableEmployerPaymentSummary> CalculateReportableEmployerSuper(int paymentSummarySessionId);
        /// <summary>
        /// Takes only the employee summaries, with no session or data template.
        /// </summary>
        IPaymentSummaryAssistantContainer SavePaymentSummaryEmployeeData(IEnumerable<IEmployeePaymentSummary> employeePaymentSummaries);
    }
}
