/*
 * Serves the single touch payroll setup: it builds the container, runs a readiness check and
 * records the company's registered flag. Setup adds the company preferences to the composite after
 * the base setup has run. GetValidationResults sends the container to a named readiness-check
 * operation and returns the results. UpdateIsStpRegisteredCompanyPropertyService reads the
 * preferences, changes one flag and writes them back through a single cached preferences service.
 */
#region using...
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Validation;
using System.ServiceModel;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISingleTouchPayrollContainerService))]
    [EndpointContract(typeof(ISingleTouchPayrollContainerService))]
    public class SingleTouchPayrollContainerService : ObjectContainerBusinessServiceBase<SingleTouchPayrollContainer, VALNEVIK.Huxley.API.ApplicationServices.Container.ISingleTouchPayrollContainer>, ISingleTouchPayrollContainerService
    {
        /// <summary>
        /// Created on first use by GetCompanyPreferencesService and reused for later calls on this
        /// instance.
        /// </summary>
        private ICompanyPreferencesService _companyPreferencesService;

        #region Command Methods

        public SingleTouchPayrollContainerService(ICompanyFile cf) : base(cf) { }

        #endregion

        #region Service Command Methods

        protected override void SetupCompositeObject(CompositeObjectBase<SingleTouchPayrollContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetCompanyPreferences(composite);
        }

        #endregion
        /// <summary>
        /// Returns only the ValidationResults of the named readiness-check operation, passing the
        /// container and the company file through unchanged.
        /// </summary>
        public IEnumerable<IValidationResult> GetValidationResults(VALNEVIK.Huxley.API.ApplicationServices.Container.ISingleTouchPayrollContainer container)
        {
            var process = RunNewStack.Execute<SingleTouchPayrollProcessReturn>("InvokeProcessSingleTouchPayrollReadinessCheck", CompanyFile, container, true);

            return process.ValidationResults;
        }

        public void UpdateIsStpRegisteredCompanyPropertyService(bool isStpRegistered)
        {
            // This is a read, change and write-back sequence: the preferences are fetched, one
            // flag is set, and the whole object is passed to SetPreferences. The cast requires an
            // IIntCompanyPreferences, or it throws InvalidCastException.
            var prefs = (IIntCompanyPreferences)GetCompanyPreferencesService().GetPreferences();
            prefs.IsStpRegistered = isStpRegistered;

            GetCompanyPreferencesService().SetPreferences(prefs);
        }

        #region PrivateMethods
        private ICompanyPreferencesService GetCompanyPreferencesService()
        {
            return _companyPreferencesService ?? (_companyPreferencesService = this.CreateService<ICompanyPreferencesService>());
        }
        #endregion


    }
    public class SingleTouchPayrollProcessReturn
    {
        public SingleTouchPayrollProcessReturn()
        {
            // Starts with an empty sequence, so ValidationResults is not null unless a caller sets
            // it to null.
            ValidationResults = Enumerable.Empty<IValidationResult>();
        }
        public IEnumerable<IValidationResult> ValidationResults { get; set; }

    }
}
