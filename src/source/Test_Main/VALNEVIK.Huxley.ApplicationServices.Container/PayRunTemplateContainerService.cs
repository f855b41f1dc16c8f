/*
 * Serves pay run template calculations for the AU region by forwarding each request to
 * RunNewStack.Execute with an operation name, the company file and the caller's arguments. The
 * four calculation entry points each delegate to a matching InNewStack helper, which adds
 * CompanyFile. CreateEmployeeTemplates goes through RunInNewStack with warnings ignored. The class
 * declares no fields, so its methods can be called in any order. Each result is whatever the
 * executed operation returns, cast to the expected interface.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Serialization;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using IPayRunTemplateReferenceDataContainer = VALNEVIK.Huxley.ApplicationServices.Container.API.IPayRunTemplateReferenceDataContainer;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPayRunTemplateContainerService), ProductCode.All, ComplianceRegion.AU)]
    [EndpointContract(typeof(IPayRunTemplateContainerService))]
    public class PayRunTemplateContainerService :
        ObjectContainerBusinessServiceBase<PayRunTemplateReferenceDataContainer, IPayRunTemplateReferenceDataContainer>,
        IPayRunTemplateContainerService
    {
        public PayRunTemplateContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// The edited financial line reaches the "InvokeRecalculateHours" operation through the
        /// wider IEmployeePaymentTemplateLineBase parameter of RecalculateHoursInNewStack.
        /// </summary>
        public IEmployeePaymentTemplate RecalculateHours(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine)
        {
            return RecalculateHoursInNewStack(CompanyFile, container, employeePaymentTemplate, editedLine);
        }

        public IEmployeePaymentTemplate RecalculateAmount(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine)
        {
            return RecalculateAmountInNewStack(CompanyFile, container, employeePaymentTemplate, editedLine);
        }

        /// <summary>
        /// Unlike the other three entry points this one takes an hourly line, matching the
        /// parameter type of the private CalculateHoursInNewStack.
        /// </summary>
        public IEmployeePaymentTemplate CalculateHours(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyLine editedLine)
        {
            return CalculateHoursInNewStack(CompanyFile, container, employeePaymentTemplate, editedLine);
        }

        public IEmployeePaymentTemplate CalculateAmount(IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine)
        {
            return CalculateAmountInNewStack(CompanyFile, container, employeePaymentTemplate, editedLine);
        }

        public IPayRunTemplateResultContainer CreateEmployeeTemplates(IPayRunTemplateReferenceDataContainer container)
        {
            // Passes true as ignoreWarnings, so this entry point gives callers no way to turn
            // warnings back on.
            return RunInNewStack(CompanyFile, container, true);
        }

        /// <summary>
        /// Takes the company file and warnings flag explicitly instead of using CompanyFile, so a
        /// caller can choose both.
        /// </summary>
        public IPayRunTemplateResultContainer RunInNewStack(ICompanyFile companyFile, IPayRunTemplateReferenceDataContainer parameters, bool ignoreWarnings)
        {
            return RunNewStack.Execute<IPayRunTemplateResultContainer>("InvokeCreateEmployeeTemplates", companyFile, parameters, ignoreWarnings);
        }

        /// <summary>
        /// Arguments reach the operation in the order company file, container, template, edited
        /// line. Any IEmployeePaymentTemplateLineBase is accepted, not just the financial line that
        /// RecalculateHours takes.
        /// </summary>
        public IEmployeePaymentTemplate RecalculateHoursInNewStack(ICompanyFile companyFile, IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateLineBase editedLine)
        {
            return RunNewStack.Execute<IEmployeePaymentTemplate>("InvokeRecalculateHours", companyFile, container, employeePaymentTemplate, editedLine);
        }

        public IEmployeePaymentTemplate RecalculateAmountInNewStack(ICompanyFile companyFile, IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateLineBase editedLine)
        {
            return RunNewStack.Execute<IEmployeePaymentTemplate>("InvokeRecalculateAmount", companyFile, container, employeePaymentTemplate, editedLine);
        }

        /// <summary>
        /// Private, unlike the two recalculate helpers, so the only way in is CalculateHours.
        /// </summary>
        private IEmployeePaymentTemplate CalculateHoursInNewStack(ICompanyFile companyFile, IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyLine editedLine)
        {
            return RunNewStack.Execute<IEmployeePaymentTemplate>("InvokeCalculateHours", companyFile, container, employeePaymentTemplate, editedLine);
        }

        private IEmployeePaymentTemplate CalculateAmountInNewStack(ICompanyFile companyFile, IPayRunTemplateReferenceDataContainer container, IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateFinancialLine editedLine)
        {
            return RunNewStack.Execute<IEmployeePaymentTemplate>("InvokeCalculateAmount", companyFile, container, employeePaymentTemplate, editedLine);
        }

        public class PayRunTemplateContainerResult : PayRunTemplateResultContainer
        {
        }
    }
}
