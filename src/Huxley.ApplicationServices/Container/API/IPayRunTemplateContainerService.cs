/*
 * Declares the pay run template service. Four recalculations each take the reference data
 * container, an employee's template and the edited line, and return a template; a fifth call
 * creates employee templates from a reference container into a result container.
 */
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunTemplateContainerService : IObjectContainerBusinessService<IPayRunTemplateReferenceDataContainer>
    {
        IEmployeePaymentTemplate RecalculateHours(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine);
        IEmployeePaymentTemplate RecalculateAmount(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine);
        /// <summary>
        /// This is the only one of the four that takes an hourly line; the other three take a
        /// financial line.
        /// </summary>
        IEmployeePaymentTemplate CalculateHours(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyLine editedLine);
        IEmployeePaymentTemplate CalculateAmount(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine);
        IPayRunTemplateResultContainer CreateEmployeeTemplates(IPayRunTemplateReferenceDataContainer container);
    }
}
