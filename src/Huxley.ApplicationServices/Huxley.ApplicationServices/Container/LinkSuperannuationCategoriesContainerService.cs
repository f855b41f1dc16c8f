/*
 * Serves the screen that links superannuation payroll categories to payment summary fields. Setup
 * fills the container with category summaries from the presentation payroll service. Separate
 * calls create blank link records and save the electronic reporting data template. Each
 * collaborating service is created on first access through a private property and kept for the
 * life of this object. Saving hands off to the payment summary assistant container service, so the
 * caller gets that assistant's container back rather than this one.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Presentation.PresentationEntities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.Payroll.API.AU;
using VALNEVIK.Huxley.Services.Payroll.AU;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Contains a set of methods that are related to retrieving the relevant composite container.
    /// </summary>
    [RegisterProfiledType(typeof(ILinkSuperannuationCategoriesContainerService))]
    [EndpointContract(typeof(ILinkSuperannuationCategoriesContainerService))]
    public class LinkSuperannuationCategoriesContainerService :
        ObjectContainerBusinessServiceBase<LinkSuperannuationCategoriesContainer, ILinkSuperannuationCategoriesContainer>,
        ILinkSuperannuationCategoriesContainerService
    {
        /// <summary>
        /// Backing fields for the lazily created services below; each starts null until its
        /// property is first read.
        /// </summary>
        private IPresentationPayrollService _presentationPayrollService;
        private ISAPIElectronicReportingSpecificationDataTemplateService _electronicReportingSpecDataTemplateService;
        private PaymentSummaryAssistantContainerService _paymentSummaryAssistantContainerService;

        public LinkSuperannuationCategoriesContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Creates the service on first read and returns the same instance afterwards.
        /// </summary>
        private IPresentationPayrollService PresentationPayrollService
        {
            get
            {
                if (_presentationPayrollService == null)
                {
                    _presentationPayrollService = CreateService<IPresentationPayrollService>();
                }

                return _presentationPayrollService;
            }
        }

        private ISAPIElectronicReportingSpecificationDataTemplateService ElectronicReportingSpecDataTemplateService
        {
            get
            {
                if (_electronicReportingSpecDataTemplateService == null)
                {
                    _electronicReportingSpecDataTemplateService = CreateService<ISAPIElectronicReportingSpecificationDataTemplateService>();
                }

                return _electronicReportingSpecDataTemplateService;
            }
        }

        private PaymentSummaryAssistantContainerService PaymentSummaryAssistantContainerService
        {
            get
            {
                if (_paymentSummaryAssistantContainerService == null)
                {
                    // The cast requires CreateService to return this concrete class for the
                    // interface; any other implementation would throw InvalidCastException here.
                    _paymentSummaryAssistantContainerService = (PaymentSummaryAssistantContainerService)CreateService<IPaymentSummaryAssistantContainerService>();
                }

                return _paymentSummaryAssistantContainerService;
            }
        }

        /// <summary>
        /// This method sets only the category summaries on the container.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<LinkSuperannuationCategoriesContainer> composite)
        {
            composite.ObjectContainer.SuperannuationPayrollCategories = PresentationPayrollService.GetSuperannuationPayrollCategorySummary();
        }

        /// <summary>
        /// Get new Super Payment Summary Category reference.
        /// </summary>
        /// <param name="numberOfNewSuperRef">No of instances of categories to be created</param>
        /// <returns>List of Superannuation Payment Summary Field ~ Payroll Category Reference</returns>
        public List<ISuperannuationPaymentSummaryFieldPayrollCategoryRef> GetNewSuperannuationPaymentSummaryFieldPayrollCategoryRef(int numberOfNewSuperRef)
        {
            var newSuperRefs = new List<ISuperannuationPaymentSummaryFieldPayrollCategoryRef>();
            // Makes one template-service call per requested reference, so each entry is a
            // separately created object. Zero or a negative count gives an empty list; for
            // example, 3 yields a list of three new references.
            for (int i = 0; i < numberOfNewSuperRef; i++)
            {
                newSuperRefs.Add(ElectronicReportingSpecDataTemplateService.GetNewSuperannuationPaymentSummaryFieldPayrollCategoryRef());
            }

            return newSuperRefs;
        }

        /// <summary>
        /// Save Electronic Reporting Specification Data Template which control the Payment Summary Assistant
        /// </summary>
        /// <param name="dataTemplate">Container holding the modified data</param>
        /// <returns>Container containing all information relvant to Payment Summary Assistant</returns>
        public IPaymentSummaryAssistantContainer SaveElectronicReportingSpecDataTemplate(IElectronicReportingSpecificationDataTemplate dataTemplate)
        {
            // The update runs before the assistant container is fetched, so that container is
            // built after the template change.
            ElectronicReportingSpecDataTemplateService.UpdateItem(dataTemplate);

            return PaymentSummaryAssistantContainerService.GetPaymentSummaryAssistantContainer();
        }
    }
}
