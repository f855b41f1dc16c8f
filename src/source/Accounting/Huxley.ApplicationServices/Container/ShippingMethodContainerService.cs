/*
 * Loads, creates and saves one shipping method held in a ShippingMethodContainer. Setup by id, or
 * for a new container, runs the base setup first and then fills the container from a shipping
 * method service that is created on first use and cached. Saving rejects a container with no
 * shipping method and validates the entity. It returns early on errors or on warnings that are not
 * ignored. Otherwise it writes the entity through the service, keeps the returned entity and
 * submits the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Extensions;
using VALNEVIK.Huxley.API.Helpers;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.BusinessRule.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Services;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.QueryExpression.API;
using VALNEVIK.Huxley.Services.DataTransfer;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IShippingMethodContainerService), ProductCode.Accounting, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IShippingMethodContainerService))]
    public class ShippingMethodContainerService : ObjectContainerBusinessServiceBase<ShippingMethodContainer, IShippingMethodContainer>, IShippingMethodContainerService
    {
        /// <summary>
        /// Stays null until GetShippingMethodService first runs; after that the same service
        /// instance serves every call.
        /// </summary>
        private IIntShippingMethodService _shippingMethodService;

        public ShippingMethodContainerService(ICompanyFile cf): base(cf)
        {
        }

        protected override void SetupContainerObjectById(ShippingMethodContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            var shippingMethodService = GetShippingMethodService();
            container.ShippingMethod = shippingMethodService.GetItemById(id);
        }

        public override void SetupContainerObjectNewContainer(ShippingMethodContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            var shippingMethodService = GetShippingMethodService();
            container.ShippingMethod = shippingMethodService.GetNewItem();
        }

        /// <summary>
        /// Creates the service only while the field is null, so repeated setup calls share one
        /// instance.
        /// </summary>
        private IIntShippingMethodService GetShippingMethodService()
        {
            if (_shippingMethodService == null)
            {
                _shippingMethodService = CreateService<IIntShippingMethodService>();
            }
            return _shippingMethodService;
        }

        /// <summary>
        /// A container with a null ShippingMethod fails here with an ArgumentException that names
        /// the container parameter.
        /// </summary>
        protected override void PreValidateContainer(IShippingMethodContainer container)
        {
            if (container.ShippingMethod == null)
                throw new ArgumentException("You must provide an Shipping Method to process", "container");
        }

        /// <summary>
        /// An empty result sequence means no entity was present. Results with errors, or with
        /// warnings when ignoreWarnings is false, mean the update was skipped.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
                                                                            IShippingMethodContainer container, bool ignoreWarnings)
        {
            var entity = container.ShippingMethod;
            if (entity == null)
                return Enumerable.Empty<IValidationResult>();

            var validationResults = ValidateObject(container.ShippingMethod, session, context);
            if (validationResults.Any(x => x.Severity == Severity.Error))
                return validationResults;

            // Example: validation yields one warning and no errors. With ignoreWarnings false that
            // warning is returned and nothing is written; with ignoreWarnings true the update
            // proceeds.
            if (!ignoreWarnings && validationResults.Any(x => x.Severity == Severity.Warning))
                return validationResults;

            IShippingMethod entityOut;
            validationResults =
                UpdateServiceObject<IIntShippingMethodService, IShippingMethod>(
                    entity, out entityOut, null);
            // Callers read back the entity returned by the update rather than the one they passed
            // in.
            container.ShippingMethod = entityOut;
            session.SubmitChanges();
            return validationResults;
        }
    }
}
