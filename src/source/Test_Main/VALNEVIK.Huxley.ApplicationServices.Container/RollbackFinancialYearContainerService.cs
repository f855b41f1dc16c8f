/*
 * Rolls back a financial year for the AU region through RunNewStack operations. A new container is
 * filled with the current and previous years loaded by "InvokeLoadRollbackFinancialYear".
 * Processing sends an ObjectCloner clone of the container to "InvokeProcessRollbackFinancialYear"
 * and returns that operation's validation results. RollbackFinancialYearContainerResult is the
 * result type both operations are executed as.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IRollbackFinancialYearContainerService), ProductCode.All, ComplianceRegion.AU)]
    [EndpointContract(typeof(IRollbackFinancialYearContainerService))]
    public class RollbackFinancialYearContainerService :
        ObjectContainerBusinessServiceBase<RollbackFinancialYearContainer, IRollbackFinancialYearContainer>,
        IRollbackFinancialYearContainerService
    {
        public RollbackFinancialYearContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<RollbackFinancialYearContainer> composite)
        {
            base.SetupCompositeObject(composite);

            // Called only after the base setup has run, adding the accounting properties to the
            // composite.
            SetAccountingProperties(composite);
        }

        public override void SetupContainerObjectNewContainer(RollbackFinancialYearContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            // Only CurrentYear and PreviousYear are taken from the load result; its
            // ValidationResults are not read.
            var context = RunNewStack.Execute<RollbackFinancialYearContainerResult>("InvokeLoadRollbackFinancialYear", CompanyFile);
            container.CurrentYear = context.CurrentYear;
            container.PreviousYear = context.PreviousYear;
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(
            IDataContext session,
            IValidationContext context,
            IRollbackFinancialYearContainer container,
            bool ignoreWarnings)
        {
            // The cast throws InvalidCastException if the cloned object does not implement
            // IRollbackFinancialYearContainer.
            var parameters = (IRollbackFinancialYearContainer)ObjectCloner.CloneObject(container);

            var result = RunNewStack.Execute<RollbackFinancialYearContainerResult>(
                "InvokeProcessRollbackFinancialYear", CompanyFile, parameters, ignoreWarnings);

            // Returns the operation's ValidationResults as they are, so a null there reaches the
            // caller as null.
            return result.ValidationResults;
        }
    }

    /// <summary>
    /// The load path reads only the two years from this type, and the processing path reads only
    /// ValidationResults.
    /// </summary>
    public class RollbackFinancialYearContainerResult
    {
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public FinancialYearInfo CurrentYear { get; set; }
        public FinancialYearInfo PreviousYear { get; set; }
    }
}
