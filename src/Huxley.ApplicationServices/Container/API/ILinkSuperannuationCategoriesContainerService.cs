/*
 * Creates a given count of new superannuation field references and saves a data template; saving
 * returns a payment summary assistant container, not this one.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ILinkSuperannuationCategoriesContainerService : IObjectContainerBusinessService<ILinkSuperannuationCategoriesContainer>
    {
        List<ISuperannuationPaymentSummaryFieldPayrollCategoryRef> GetNewSuperannuationPaymentSummaryFieldPayrollCategoryRef(int numberOfNewSuperRef);
        IPaymentSummaryAssistantContainer SaveElectronicReportingSpecDataTemplate(IElectronicReportingSpecificationDataTemplate dataTemplate);
    }
}
