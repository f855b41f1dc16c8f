/*
 * Provides a container holding the list of tax code summaries. When the base class sets up the
 * composite object, this service adds user preferences and company settings, then fills the
 * container's list from the presentation service. Because the list is cleared before the new
 * summaries are added, a repeated setup replaces the entries instead of appending to them.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ITaxCodeListContainerService), ProductCode.StandardAccounting, ComplianceRegion.AU)]
    [EndpointContract(typeof(ITaxCodeListContainerService))]
    public class TaxCodeListContainerService : ObjectContainerServiceBase<TaxCodeListContainer, ITaxCodeListContainer>, ITaxCodeListContainerService
    {
        public TaxCodeListContainerService(Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<TaxCodeListContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetCompanySettings(composite);

            var presentationService = GetPresentationService();

            var objectContainer = composite.ObjectContainer;
            // Without a container, the preferences and settings are still applied, but no list is
            // loaded.
            if (objectContainer == null)
            {
                return;
            }

            // ResetTaxCodeList clears the existing entries first, so the container ends up with
            // exactly the presentation service's current summaries.
            objectContainer.ResetTaxCodeList(presentationService.GetTaxCodeSummary());
        }

        private IPresentationService GetPresentationService()
        {
            // The service comes from the application with the company file passed in, rather than
            // from the base class's CreateService.
            return CompanyFile.Application.CreateService<IPresentationService>(CompanyFile);
        }
    }
}
