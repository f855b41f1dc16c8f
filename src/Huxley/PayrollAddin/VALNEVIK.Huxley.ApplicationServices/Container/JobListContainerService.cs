/*
 * Builds the job-list container for a company file. After the base setup it applies user
 * preferences, company settings and the job status lookup set. It then replaces the container's
 * jobs with the job summaries from the presentation service. The presentation service is created
 * through the company file's application on every setup.
 */
#region using

using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

#endregion
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType( typeof( IJobListContainerService ), ProductCode.Unknown, ComplianceRegion.Global )]
    [EndpointContract( typeof( IJobListContainerService ) )]
    public class JobListContainerService : ObjectContainerServiceBase<JobListContainer, IJobListContainer>, IJobListContainerService
    {
        #region Constructors and Destructors

        public JobListContainerService( ICompanyFile cf )
            : base( cf )
        {
        }

        #endregion

        #region Overridden Methods
        /// <summary>
        /// Setups the composite object.
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected override void SetupCompositeObject( CompositeObjectBase<JobListContainer> composite )
        {
            base.SetupCompositeObject( composite );

            SetUserPreferences( composite );
            SetCompanySettings( composite );
            SetLookupValues( composite, SetType.Unknown_JobStatus );

            var presentationService = GetPresentationService();

            var container = composite.ObjectContainer;

            // Leaving here skips only the job list; preferences, settings and lookups have already
            // been applied.
            if( container == null )
                return;

            // ResetJobList clears before adding, so a repeated setup replaces the jobs instead of
            // duplicating them.
            container.ResetJobList( presentationService.GetJobSummary() );
        }

        #endregion
        
        private IPresentationService GetPresentationService()
        {            
            return CompanyFile.Application.CreateService<IPresentationService>( CompanyFile );
        }
    }
}
