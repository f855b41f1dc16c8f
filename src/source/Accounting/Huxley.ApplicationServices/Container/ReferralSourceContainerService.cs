/*
 * Loads, creates and saves a single referral source held in a ReferralSourceContainer. Setup by
 * id, or for a new container, runs the base setup first and then fills the container from a
 * referral source service that is created once and reused. Saving first rejects a container with
 * no referral source. It then validates the entity and stops on errors or on warnings that are not
 * ignored. Otherwise it writes the entity through the service, stores the returned entity in the
 * container and submits the session.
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
    [RegisterProfiledType(typeof(IReferralSourceContainerService), ProductCode.Accounting, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IReferralSourceContainerService))]
    public class ReferralSourceContainerService : ObjectContainerBusinessServiceBase<ReferralSourceContainer, IReferralSourceContainer>, IReferralSourceContainerService
    {
        /// <summary>
        /// Starts null and is filled on first use by GetReferralSourceService; every later call on
        /// this instance reuses it.
        /// </summary>
        private IIntReferralSourceService _referralSourceService;

        public ReferralSourceContainerService(ICompanyFile cf): base(cf)
        {
        }

        protected override void SetupContainerObjectById(ReferralSourceContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            var referralSourceService = GetReferralSourceService();
            container.ReferralSource = referralSourceService.GetItemById(id);
        }

        public override void SetupContainerObjectNewContainer(ReferralSourceContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            var referralSourceService = GetReferralSourceService();
            container.ReferralSource = referralSourceService.GetNewItem();
        }

        /// <summary>
        /// The null check means the service is created only once, and later calls return the cached
        /// instance.
        /// </summary>
        private IIntReferralSourceService GetReferralSourceService()
        {
            if (_referralSourceService == null)
            {
                _referralSourceService = CreateService<IIntReferralSourceService>();
            }
            return _referralSourceService;
        }

        /// <summary>
        /// A container whose ReferralSource is null is rejected with an ArgumentException that
        /// names the container parameter.
        /// </summary>
        protected override void PreValidateContainer(IReferralSourceContainer container)
        {
            if (container.ReferralSource == null)
                throw new ArgumentException("You must provide an ReferralSource to process", "container");
        }

        /// <summary>
        /// Every path returns validation results. An empty sequence means no entity was present,
        /// and results with errors or unignored warnings mean the update was skipped.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
                                                                            IReferralSourceContainer container, bool ignoreWarnings)
        {
            var entity = container.ReferralSource;
            if (entity == null)
                return Enumerable.Empty<IValidationResult>();

            var validationResults = ValidateObject(container.ReferralSource, session, context);
            if (validationResults.Any(x => x.Severity == Severity.Error))
                return validationResults;

            // Warnings alone block the save unless ignoreWarnings is true. For example, one
            // warning with no errors and ignoreWarnings false returns that warning without calling
            // the update.
            if (!ignoreWarnings && validationResults.Any(x => x.Severity == Severity.Warning))
                return validationResults;

            IReferralSource entityOut;
            validationResults =
                UpdateServiceObject<IIntReferralSourceService, IReferralSource>(
                    entity, out entityOut, null);
            // The entity returned by the update replaces the caller's input, so the container
            // exposes what the service handed back.
            container.ReferralSource = entityOut;
            session.SubmitChanges();
            return validationResults;
        }
    }
}
