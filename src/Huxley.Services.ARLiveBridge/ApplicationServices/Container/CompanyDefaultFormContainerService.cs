/*
 * Reads, stores and processes a company's last used form for each form type. Each public operation
 * passes a named operation and its arguments, with the company file first, to RunNewStack.Execute.
 * PerformProcessing is the base class hook for saving a container. It skips containers without a
 * form, delegates to RunInNewStack and returns the validation results from the returned object.
 * CompanyDefaultFormContainer carries the form in, and CompanyDefaultFormProcessReturn carries the
 * results back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Validation;
using System.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ICompanyDefaultFormContainerService))]
    [EndpointContract(typeof(ICompanyDefaultFormContainerService))]
    public class CompanyDefaultFormContainerService : ObjectContainerBusinessServiceBase<CompanyDefaultFormContainer, ICompanyDefaultFormContainer>, ICompanyDefaultFormContainerService
    {
        public CompanyDefaultFormContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Rejects a container that has no CompanyDefaultForm by throwing ArgumentException.
        /// </summary>
        protected override void PreValidateContainer(ICompanyDefaultFormContainer container)
        {
            if (container.CompanyDefaultForm == null)
            {
                throw new ArgumentException("You must provide an CompanyDefaultFormContainer to process", "container");
            }
        }

        /// <summary>
        /// Gets the stored last used forms value for the form type specified and for the current CF, CoFile and User
        /// </summary>
        /// <param name="formType">Type of the form.</param>
        /// <returns>The Last Used Form of the specified form type</returns>
        public string GetStoredLastUsedFormsValue(CompanyDefaultFormType formType)
        {
            return RunNewStack.Execute<string>("InvokeGetCompanyDefaultFormByFormType", CompanyFile, formType);
        }

        /// <summary>
        /// Stores formName as the last used form for formType. The returned process object is
        /// discarded, so any validation results it carries are not passed back to the caller.
        /// </summary>
        public void SetStoredLastUsedFormsValue(CompanyDefaultFormType formType, string formName)
        {
            RunNewStack.Execute<CompanyDefaultFormProcessReturn>("InvokeSetCompanyDefaultFormByFormType", CompanyFile, formType, formName);
        }

        /// <summary>
        /// A null form here yields an empty result set rather than the exception
        /// PreValidateContainer throws, so such a container is skipped without any error.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICompanyDefaultFormContainer container, bool ignoreWarnings)
        {
            // ignore invalid containers
            if (container.CompanyDefaultForm == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            container.CompanyDefaultForm = container.CompanyDefaultForm;

            var processReturn = RunInNewStack(CompanyFile, container, ignoreWarnings);

            // A null return from the named operation is treated as a failure rather than as a
            // success with no results.
            if (processReturn == null)
            {
                throw new InvalidOperationException("CompanyDefaultForm container service returned no value");
            }

            return processReturn.ValidationResults;
        }

        /// <summary>
        /// Being static, it works only from the company file and container passed in, and it
        /// forwards ignoreWarnings unchanged.
        /// </summary>
        public static CompanyDefaultFormProcessReturn RunInNewStack(ICompanyFile companyFile, ICompanyDefaultFormContainer container,
            bool ignoreWarnings)
        {
            return RunNewStack.Execute<CompanyDefaultFormProcessReturn>("InvokeCompanyDefaultFormProcess", companyFile, container, ignoreWarnings);
        }
    }
    [Serializable]
    public class CompanyDefaultFormContainer : ICompanyDefaultFormContainer
    {
        public VALNEVIK.Huxley.API.Entities.ICompanyDefaultForm CompanyDefaultForm { get; set; }
    }
    public class CompanyDefaultFormProcessReturn
    {
        public CompanyDefaultFormProcessReturn()
        {
            // Starts with an empty sequence, so ValidationResults is not null unless a caller sets
            // it to null.
            ValidationResults = Enumerable.Empty<IValidationResult>();
        }
        public IEnumerable<IValidationResult> ValidationResults { get; set; }

    }
}
