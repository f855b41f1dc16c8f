/*
 * Loads and saves the list of tags held by an identifier container. GetIdentifierContainerObject
 * resets a composite's container to an empty list and then fills it with only the system tags from
 * the tag service. Saving validates every tag and returns the combined results on any error or on
 * warnings that are not ignored. Otherwise it updates all tags in one call, submits the session
 * and returns no results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using ProductCode = VALNEVIK.Huxley.API.Configuration.ProductCode;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IIdentifierContainerService), ProductCode.MobileRegister, ComplianceRegion.Global)]
    [EndpointContract(typeof(IIdentifierContainerService))]
    public class IdentifierContainerService : VALNEVIK.Huxley.ApplicationServices.Core.ObjectContainerBusinessServiceBase<IdentifierContainer, IIdentifierContainer>, IIdentifierContainerService
    {
        /// <summary>
        /// Created on the first call to GetTagService and reused afterwards.
        /// </summary>
        private ISAPITagService _tagService;

        public IdentifierContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        public override void SetupContainerObjectNewContainer(IdentifierContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            //Initialize the ObjectContainer
            container.IdentifierList = new List<ITag>();
        }

        /// <summary>
        /// Setup must run before the list is loaded, because SetupContainerObjectNewContainer
        /// replaces IdentifierList with a new empty list. Tags whose IsSystem is false are dropped,
        /// so if the service returns five tags and two are system tags, the list holds two.
        /// </summary>
        public ICompositeObject<IIdentifierContainer> GetIdentifierContainerObject()
        {
            var composite = GetCompositeObject();
            var container = composite.ObjectContainer as IdentifierContainer;

            if (container == null)
                return null;

            SetupContainerObjectNewContainer(container);

            container.IdentifierList = GetTagService().GetAllItems().Where(a => a.IsSystem).ToList();
            
            return composite;
        }

        private ISAPITagService GetTagService()
        {
            return _tagService ?? (_tagService = CreateService<ISAPITagService>());
        }

        protected override void PreValidateContainer(IIdentifierContainer container)
        {
            if (container.IdentifierList == null)
                throw new ArgumentException("You must provide an Identifier List to process", "container");
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IIdentifierContainer container, bool ignoreWarnings)
        {
            IList<ITag> identifierList = container.IdentifierList;

            // A null list returns no results and saves nothing.
            if (identifierList == null)
                return Enumerable.Empty<IValidationResult>();

            var validationResults = new List<IValidationResult>();

            // Every tag is validated even after one fails, so the caller gets the results for all
            // tags together. For example, with three tags where one has an error, all results are
            // returned and none of the tags are saved.
            foreach (var item in identifierList)
            {
                var itemValidationResults = ValidateObject(item, session, context).ToList();
                validationResults.AddRange(itemValidationResults);
            }

            if (validationResults.Any(x => x.Severity == Severity.Error))
                return validationResults;

            if (!ignoreWarnings)
                if (validationResults.Any(x => x.Severity == Severity.Warning))
                    return validationResults;

            // This point is reached only when there are no errors and warnings are absent or
            // ignored. Success returns an empty result set, so warnings passed over with
            // ignoreWarnings are not reported back.
            GetTagService().UpdateItems(identifierList);
            session.SubmitChanges();
            return Enumerable.Empty<IValidationResult>();
        }
    }
}
