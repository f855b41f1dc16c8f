using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ValidationFramework.Assertions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    ///     Adds Container Processing abilities of processing containers for main entities of the framework
    /// </summary>
    /// <typeparam name="TContainerClass">The Implemented Container</typeparam>
    /// <typeparam name="TContainerInterface">The Container Interface</typeparam>
    public abstract class ObjectContainerProcessServiceBase<TContainerClass, TContainerInterface> : ObjectContainerServiceBase<TContainerClass, TContainerInterface>,
        IObjectContainerProcessService<TContainerInterface>
        where TContainerClass : class, TContainerInterface, new()
        where TContainerInterface : class, IObjectContainer
    {
        /// <summary>
        ///     Protected Constructor, so that only subclasses can be created
        /// </summary>
        /// <param name="cf"></param>
        protected ObjectContainerProcessServiceBase(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        ///     <para>
        ///         Validates the container before calling a protected process step to process container and save the properties into the database, returning true if
        ///         container is saved into the database.
        ///     </para>
        ///     <para>
        ///         Sets the <see cref="IBusinessObject.IsNew" /> and <see cref="IBusinessObject.IsSaved" /> flags accordingly to true.
        ///     </para>
        /// </summary>
        /// <param name="container">The Container to Process and save</param>
        /// <param name="results">The list of validation results</param>
        /// <returns>true if process completed successfully into database and flags are set, otherwise false</returns>
        /// <exception cref="HuxleyValidationException">
        ///     If there is a problem with validation of container and entities - Only if you use the non
        ///     returning version of the ProcessContainer
        /// </exception>
        public bool ProcessContainer(TContainerInterface container, out IEnumerable<IValidationResult> results)
        {
            // Stays false unless Process succeeds; it decides both whether the transaction scope
            // is completed and whether the event is published.
            var success = false;
            // The scope wraps the unit of work, so the session is disposed before Complete is
            // called or skipped.
            using (var huxleyTransaction = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var session = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
                {
                    var context = GetValidationContext(false);
                    // Passing false makes any error or warning return false instead of throwing,
                    // so results are handed back to the caller.
                    success = Process(container, false, out results, session, context);
                }
                // The scope is completed only on success; on failure it is disposed without
                // Complete.
                if (success)
                {
                    huxleyTransaction.Complete();
                }
            }
            // The event and audit notification run only after the transaction scope has been
            // disposed, and only on success.
            if (success)
            {
                PublishContainerEvent(container);
                NotifyAuditableChanges();
            }
            return success;
        }

        /// <summary>
        ///     Called after the container has been successfully processed.
        /// </summary>
        protected virtual void NotifyAuditableChanges()
        {
        }

        /// <summary>
        ///     <para>
        ///         Validates the container before calling a protected process step to process container and save the properties into the database, throwing exception
        ///         if container isn't saved into the database.
        ///     </para>
        ///     <para>
        ///         Sets the <see cref="IBusinessObject.IsNew" /> and <see cref="IBusinessObject.IsSaved" /> flags accordingly to true.
        ///     </para>
        /// </summary>
        /// <param name="container">The Container to Process and save</param>
        /// <exception cref="HuxleyValidationException">If there is a problem with validation of container and entities</exception>
        public void ProcessContainer(TContainerInterface container)
        {
            var isProcessed = false;
            // Complete is called unconditionally below; only a HuxleyValidationException from
            // Process skips it.
            using (var huxleyTransaction = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var session = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
                {
                    // This context ignores warnings, matching the true passed to Process below.
                    var context = GetValidationContext(true);
                    IEnumerable<IValidationResult> results;
                    // Passing true means errors throw and warnings do not block saving, so when
                    // this returns the value is always true.
                    isProcessed = Process(container, true, out results, session, context);
                }
                huxleyTransaction.Complete();
            }
            if (isProcessed)
            {
                PublishContainerEvent(container);
                NotifyAuditableChanges();
            }
        }

        /// <summary>
        /// Runs inside the caller's session and validation context, with no transaction scope, no
        /// event publishing and no audit notification.
        /// </summary>
        internal bool ProcessContainer(TContainerInterface container, bool ignoreValidationResults, out IEnumerable<IValidationResult> results,
            IDataContext session, IValidationContext validationContext)
        {
            return Process(container, ignoreValidationResults, out results, session, validationContext);
        }

        /// <summary>
        ///     <para>
        ///         Validates the container before calling a protected process step to process container and save the properties into the database, returned the
        ///         validation results if container isn't saved into the database.
        ///     </para>
        ///     <para>
        ///         Sets the <see cref="IBusinessObject.IsNew" /> and <see cref="IBusinessObject.IsSaved" /> flags accordingly to true.
        ///     </para>
        /// </summary>
        /// <param name="container">The Container to Process and save</param>
        /// <param name="ignoreValidationResults">
        ///     if true, the container will be saved regardless of any process issues that have been encountered/logged, if false any issue that occurs will be
        ///     rolled back.
        /// </param>
        /// <param name="results">The list of validation results</param>
        /// <param name="session">Database session</param>
        /// <param name="validationContext">Validation context</param>
        /// <exception cref="HuxleyValidationException">If there is a problem with validation of container and entities</exception>
        protected bool Process(TContainerInterface container, bool ignoreValidationResults, out IEnumerable<IValidationResult> results, IDataContext session, IValidationContext validationContext)
        {
            // The session and context are checked before the container, so a call with all three
            // null reports the session.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            if (validationContext == null)
            {
                throw new ArgumentNullException("validationContext");
            }
            if (container == null)
            {
                throw new ArgumentException("You must provide a container object to process", "container");
            }
            // PreValidateContainer runs before PerformProcessing, so an override sees the
            // container before any type-specific validation or changes.
            PreValidateContainer(container);
            //validate
            results = PerformProcessing(session, validationContext, container, ignoreValidationResults);
            //Check for errors
            if (results.Any(x => x.Severity == Severity.Error))
            {
                // With true, errors throw; with false, the caller gets false and nothing is
                // submitted.
                if (ignoreValidationResults)
                {
                    throw new HuxleyValidationException(results);
                }
                else
                {
                    return false;
                }
            }
            //Check for any warnings
            if (results.Any(x => x.Severity == Severity.Warning) && !ignoreValidationResults)
            {
                return false;
            }
            // Changes are submitted only when there are no errors and either no warnings or
            // warnings are ignored.
            session.SubmitChanges();
            return true;
        }

        protected virtual ICheckValidationResults CreateValidationStrategy(bool ignoreWarnings)
        {
            return ValidationStrategyFactory.Create(ignoreWarnings);
        }

        private ISAPIValidationService GetValidationService()
        {
            return CreateService<ISAPIValidationService>();
        }

        /// <summary>
        ///     Allows a container type process to performs some additional validation before saving
        /// </summary>
        /// <param name="container"></param>
        protected virtual void PreValidateContainer(TContainerInterface container)
        {
        }

        protected IValidationContext GetValidationContext(bool ignoreWarning)
        {
            return GetValidationService().CreateContext(ignoreWarning);
        }

        /// <summary>
        ///     Container Type Specific processing step
        /// </summary>
        /// <param name="session">Data Access Layer</param>
        /// <param name="context">Validation Context which holds cache information</param>
        /// <param name="container">Container to validate and process</param>
        /// <param name="ignoreWarnings">true to enables the processing to proceed if there are issues that are warnings, otherwise false</param>
        /// <returns>List of Validation Results</returns>
        protected virtual IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, TContainerInterface container,
            bool ignoreWarnings)
        {
            // With this default, Process finds no results and always submits the session.
            return Enumerable.Empty<IValidationResult>();
        }

        protected void PublishContainerEvent(TContainerInterface container)
        {
            // Any exception from publishing is swallowed so that a saved container is still
            // reported as processed.
            try
            {
                var companyFile = CompanyFile as ISAPICompanyFile;

                // A company file that is not an ISAPICompanyFile publishes nothing.
                if (companyFile == null)
                {
                    return;
                }

                var companyGuid = companyFile.CloudDataFileGuid;
                var uiAccessFlags = companyFile.UIAccessFlags;
                // A missing dependency container or publisher also publishes nothing.
                var eventPublisher = companyFile.Container?.Resolve<IContainerEventPublisher>();
                eventPublisher?.Publish(container, companyGuid, uiAccessFlags);
            }
            catch
            {
                // catch as we don't want processing to fail because
                // eventing has failed.
            }
        }

        protected IEnumerable<IValidationResult> ValidateList<TObject>(IEnumerable<TObject> objectsToValidate,
            IDataSession session, IValidationContext context)
            where TObject : class, IDomainObject
        {
            var validationService = GetValidationService();
            var results = new List<IValidationResult>();

            // A null sequence throws here; an empty one yields an empty list.
            foreach (var objectToValidate in objectsToValidate)
            {
                // Every object shares the same context.
                var validationResults = validationService.Validate(objectToValidate, CompanyFile, session, context);

                // A null result from the validation service adds nothing.
                if (validationResults != null)
                {
                    results.AddRange(validationResults);
                }
            }

            return results;
        }

        /// <summary>
        /// Never returns null: a null object or a null result from the service both give an empty
        /// sequence.
        /// </summary>
        protected IEnumerable<IValidationResult> ValidateObject<TObject>(TObject objectToValidate, IDataSession session,
            IValidationContext context = null)
            where TObject : class, IDomainObject
        {
            if (objectToValidate == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var validationResults = GetValidationService().Validate(objectToValidate, CompanyFile, session, context);

            if (validationResults == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            return validationResults;
        }

        protected IEnumerable<IValidationResult> ValidateAggregate<TObject>(TObject objectToValidate, IDataSession session,
            IValidationContext context)
            where TObject : class, IAggregateRoot
        {
            if (objectToValidate == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var validationResults = GetValidationService().ValidateAggregate(objectToValidate, true, CompanyFile, session, context);

            if (validationResults == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            return validationResults;
        }

        /// <summary>
        /// Null service, null objects or an empty sequence all return no results without calling
        /// the service.
        /// </summary>
        protected IEnumerable<IValidationResult> UpdateServiceObjects<TObject>(IEnumerable<TObject> saveObjects,
            IIntBusinessObjectService<TObject> service)
            where TObject : class, IAggregateRoot
        {
            if (service == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            if (saveObjects == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            if (!saveObjects.Any())
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // Only HuxleyValidationException is turned into results; any other exception
            // propagates to the caller.
            try
            {
                // Inserts run before updates; saveObjects is enumerated several times, once per
                // Any and Where.
                var toInsert = saveObjects.Where(l => l.IsNew);

                if (toInsert.Any())
                {
                    service.InsertItems(toInsert);
                }

                // This filter is evaluated after InsertItems returns, so IsNew is read as it
                // stands after the inserts.
                var toUpdate = saveObjects.Where(l => !l.IsNew);

                if (toUpdate.Any())
                {
                    service.UpdateItems(toUpdate);
                }
            }
            catch (HuxleyValidationException ex)
            {
                // If UpdateItems throws, items already inserted are not undone here; the results
                // are returned in their place.
                return ex.ValidationResults;
            }

            return Enumerable.Empty<IValidationResult>();
        }

        protected IEnumerable<IValidationResult> UpdateServiceObject<TService, TObject>(TObject saveObject, out TObject updatedObject,
            TService service = null)
            where TObject : class, IAggregateRoot
            where TService : class, IIntBusinessObjectService<TObject>
        {
            // Stays default when the object is null, no service is available, or the service
            // throws a validation exception.
            updatedObject = default(TObject);

            if (saveObject == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            // When no service is passed in, one is created through CreateService.
            service = service ?? CreateService<TService>();

            if (service == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            try
            {
                if (saveObject.IsNew)
                {
                    updatedObject = service.InsertItem(saveObject);
                }

                // Checked again rather than using else, so IsNew is read after InsertItem returns
                // and UpdateItem runs too if it is still false.
                if (!saveObject.IsNew)
                {
                    updatedObject = service.UpdateItem(saveObject);
                }
            }
            catch (HuxleyValidationException ex)
            {
                return ex.ValidationResults;
            }

            return Enumerable.Empty<IValidationResult>();
        }
    }
}
