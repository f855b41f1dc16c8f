/*
 * Fills an employment classification container during composite setup. After the base setup, it
 * asks the payroll presentation service for the classification summaries and stores them on the
 * container. The helper creates a new presentation service each time it is called, with nothing
 * cached.
 */
#region Using Statements
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ServiceModel;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType( typeof( IEmploymentClassificationListContainerService ), ProductCode.Unknown, ComplianceRegion.Global )]
    [EndpointContract( typeof( IEmploymentClassificationListContainerService ) )]
    public class EmploymentClassificationListContainerService : ObjectContainerBusinessServiceBase< EmploymentClassificationListContainer, IEmploymentClassificationListContainer >, IEmploymentClassificationListContainerService
    {
        #region Construction
        public EmploymentClassificationListContainerService( ICompanyFile cf )
            : base( cf )
        {
        }
        #endregion

        #region Private Helpers

        private IPresentationPayrollService GetPresentationPayrollService()
        {
            // CreateService runs on every call, so each setup gets its own presentation service.
            return CreateService< IPresentationPayrollService >();
        }

        #endregion

        #region Overridden Methods
        protected override void SetupCompositeObject( CompositeObjectBase< EmploymentClassificationListContainer > composite )
        {
            base.SetupCompositeObject( composite );
            var presentationService = GetPresentationPayrollService();
            var container = composite.ObjectContainer;
            // The container is used without a null check, so this step relies on the base setup
            // having supplied one.
            container.EmploymentClassifications = presentationService.GetEmploymentClassificationSummary();
        }

        #endregion Overridden
    }
}
