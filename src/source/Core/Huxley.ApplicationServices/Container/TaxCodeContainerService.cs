/*
 * Loads, creates and saves a tax code held in a container, using hooks of the generic container
 * business service base. When the composite object is set up, user preferences are added to it.
 * Loading by id or as new fills TaxCode from the tax code service after the base setup.
 * PreValidateContainer rejects a missing tax code, and PerformProcessing validates it, updates it
 * through the service and commits the data session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ITaxCodeContainerService), ProductCode.StandardAccounting, ComplianceRegion.AU)]
    [EndpointContract(typeof(ITaxCodeContainerService))]
    public class TaxCodeContainerService : ObjectContainerBusinessServiceBase<TaxCodeContainer, ITaxCodeContainer>, ITaxCodeContainerService
    {
        public TaxCodeContainerService(Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<TaxCodeContainer> composite)
        {
            base.SetupCompositeObject(composite);
            // Preferences are applied after the base setup, on the same composite.
            SetUserPreferences(composite);
        }

        protected override void SetupContainerObjectById(TaxCodeContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var taxCodeService = GetTaxCodeService();
            // Whatever the service returns for this id, including any result for an unknown id,
            // becomes the container's tax code.
            container.TaxCode = taxCodeService.GetItemById(id);
        }

        public override void SetupContainerObjectNewContainer(TaxCodeContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            var taxCodeService = GetTaxCodeService();
            container.TaxCode = taxCodeService.GetNewItem();
        }

        private ISAPITaxCodeService GetTaxCodeService()
        {
            // A fresh service reference is requested on each call, and none is stored in this
            // class.
            return CreateService<ISAPITaxCodeService>();
        }

        protected override void PreValidateContainer(ITaxCodeContainer container)
        {
            if (container.TaxCode == null)
            {
                throw new ArgumentException("You must provide an taxCode to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ITaxCodeContainer container, bool ignoreWarnings)
        {
            var taxCodeToUpdate = container.TaxCode;
            
            // With no tax code, the method returns no results and writes nothing, instead of
            // throwing.
            if (taxCodeToUpdate == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var results = ValidateObject(container.TaxCode, session, context);
            // Any error ends processing before the update, regardless of ignoreWarnings, and all
            // results, warnings included, are returned.
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }

            // Example: a single warning with ignoreWarnings false returns unsaved, and the same
            // warning with true continues to the update.
            if (!ignoreWarnings)
            {
                if (results.Any(x => x.Severity == Severity.Warning))
                {
                    return results;
                }
            }

            ITaxCode updatedObject;
            // This replaces the validation results with the update's results, so ignored warnings
            // are not reported back.
            results = UpdateServiceObject<ISAPITaxCodeService, ITaxCode>(taxCodeToUpdate, out updatedObject);
            // The container holds the updated object, not the one that was sent in.
            container.TaxCode = updatedObject;

            // The session is committed only on this path, and every early return skips it.
            session.SubmitChanges();

            return results;
        }
    }
}
