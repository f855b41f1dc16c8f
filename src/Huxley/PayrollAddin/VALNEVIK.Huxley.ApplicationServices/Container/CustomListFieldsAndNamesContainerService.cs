/*
 * Loads and saves custom fields, custom lists and price levels as one container. Setup fills the
 * container with every item of each kind and with the validation rules for each interface type.
 * PreValidateContainer rejects a container whose three sequences are all present and empty.
 * PerformProcessing then handles fields, lists and price levels in that order, each through
 * UpdateContainerList. The three read services are created on first use and kept in fields, while
 * each update service is created anew on every call.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [ RegisterProfiledType( typeof( ICustomListFieldsAndNamesContainerService ), ProductCode.Unknown, ComplianceRegion.Global ) ]
    [ EndpointContract( typeof( ICustomListFieldsAndNamesContainerService ) ) ]
    public class CustomListFieldsAndNamesContainerService : ObjectContainerProcessServiceBase< CustomListFieldsAndNamesContainer, ICustomListFieldsAndNamesContainer >, ICustomListFieldsAndNamesContainerService
    {
        #region Member Variables
        /// <summary>
        /// Each of these stays null until its accessor below first runs, and is then reused.
        /// </summary>
        private ICustomListService _customListService;
        private ICustomFieldService _customFieldService;
        private IPriceLevelService _priceLevelService;
        #endregion

        #region Constructors
        public CustomListFieldsAndNamesContainerService( ICompanyFile cf )
            : base( cf )
        {
        }
        #endregion

        #region Service Accessor
        /// <summary>
        /// Creates the service only while the field is null and returns the stored instance after
        /// that.
        /// </summary>
        private ICustomListService GetCustomListService()
        {
            if( _customListService == null )
                _customListService = CreateService< ICustomListService >();
            return _customListService;
        }

        private ICustomFieldService GetCustomFieldService()
        {
            if( _customFieldService == null )
                _customFieldService = CreateService< ICustomFieldService >();
            return _customFieldService;
        }

        private IPriceLevelService GetPriceLevelService()
        {
            if( _priceLevelService == null )
                _priceLevelService = CreateService< IPriceLevelService >();
            return _priceLevelService;
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Pres the validate container.
        /// </summary>
        /// <param name="container">The container.</param>
        protected override void PreValidateContainer( ICustomListFieldsAndNamesContainer container )
        {
            // Throws only when all three sequences are non-null and empty. A null sequence counts
            // as nothing to process. For example, CustomFields null with the other two empty
            // passes this check, and processing then returns no results.
            if( container.CustomFields != null && !container.CustomFields.Any() &&
                container.CustomLists != null && !container.CustomLists.Any() &&
                container.PriceLevels != null && !container.PriceLevels.Any())
            {
                throw new ArgumentException( "You must provide at least 1 item to process.", "container" );
            }
        }

        /// <summary>
        /// Setups the composite object.
        /// </summary>
        /// <param name="composite">The composite.</param>
        protected override void SetupCompositeObject( CompositeObjectBase< CustomListFieldsAndNamesContainer > composite )
        {
            base.SetupCompositeObject( composite );

            var container = composite.ObjectContainer;

            // Each accessor is called twice in this method; the second call reuses the cached
            // service.
            container.CustomFields = GetCustomFieldService().GetAllCustomFields();
            container.CustomLists = GetCustomListService().GetAllCustomLists();
            container.PriceLevels = GetPriceLevelService().GetAllItems();

            // Rules are requested by the interface type of each kind of item.
            container.CustomListRules = GetCustomListService().GetValidationRules( typeof( ICustomList ) );
            container.CustomFieldRules = GetCustomFieldService().GetValidationRules( typeof( ICustomField ) );
            container.PriceLevelRules = GetPriceLevelService().GetValidationRules( typeof( IPriceLevel ) );
        }

        /// <summary>
        /// Performs the processing.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="context">The context.</param>
        /// <param name="container">The container.</param>
        /// <param name="ignoreWarnings">if set to <c>true</c> [ignore warnings].</param>
        /// <returns></returns>
        protected override IEnumerable< IValidationResult > PerformProcessing( IDataContext session, IValidationContext context, ICustomListFieldsAndNamesContainer container, bool ignoreWarnings )
        {
            // Results are collected in the order fields, lists, price levels. A kind that stops on
            // validation does not stop the kinds after it.
            var results = new List< IValidationResult >();

            results.AddRange( UpdateContainerList< ICustomField, IIntCustomFieldService >( session, context, container.CustomFields, ignoreWarnings ));
            results.AddRange( UpdateContainerList< ICustomList, IIntCustomListService >( session, context, container.CustomLists, ignoreWarnings ) );
            results.AddRange( UpdateContainerList< IPriceLevel, IIntPriceLevelService >( session, context, container.PriceLevels, ignoreWarnings ) );

            return results;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Validates the whole list before saving any of it. It returns only the validation results
        /// when any error exists, or when warnings exist and ignoreWarnings is false. Otherwise it
        /// saves each object. For example, three lists with one warning and ignoreWarnings false
        /// return that warning and save nothing; with ignoreWarnings true all three are saved.
        /// </summary>
        private IEnumerable< IValidationResult> UpdateContainerList< TObject, TService >( IDataContext session, IValidationContext context, IEnumerable< TObject > processObjects, bool ignoreWarnings )
            where TObject : class, IAggregateRoot
            where TService : class, IIntBusinessObjectService< TObject >
        {
            // Null and empty sequences both give an empty result, so that kind is skipped without
            // error.
            if( processObjects == null ) // everything is fine just skip processing 
                return Enumerable.Empty< IValidationResult >();

            if( !processObjects.Any() )
                return Enumerable.Empty< IValidationResult >();

            var validationResults = ValidateList( processObjects, session, context );
            if( validationResults.Any( x => x.Severity == Severity.Error ) )
                return validationResults;

            if( !ignoreWarnings &&
                validationResults.Any( x => x.Severity == Severity.Warning ) )
                return validationResults;

            // The update service is created on every call, not cached. If it is null, nothing is
            // saved and no results are returned.
            var service = CreateService< TService >();
            if( null == service )
                return Enumerable.Empty< IValidationResult >();

            var results = new List< IValidationResult >();
            foreach( var customList in processObjects )
            {
                // Each object goes to UpdateServiceObjects in its own one-item list, and the
                // results of every call are gathered.
                results.AddRange( UpdateServiceObjects( new List< TObject > { customList }, service ) );
            }

            return results;
        }
        #endregion
    }
}
