/*
 * Loads and saves a superannuation fund held in a SuperannuationFundContainer, delegating the save
 * and the product and address lookups to ARLiveBridge.RunNewStack by operation name. A load by id
 * goes through the overridden SetupContainerObjectById, which calls the base setup and then
 * fetches the fund from ISuperannuationFundService. The public overloads that take
 * loadSuperProducts add the sorted superannuation product and electronic service address lists to
 * the loaded container. A lookup failure of type HuxleyMPoweredServicesException does not stop the
 * load; it sets FailedToLoadSuperProducts instead. Processing returns the validation results
 * reported by the bridge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;
using ARLiveBridge = VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class SuperannuationFundContainer : ISuperannuationFundContainer
    {
        public ISuperannuationFund SuperannuationFund { get; set; }
        public IEnumerable<ISuperannuationProduct> SuperannuationProducts { get; set; }
        /// <summary>
        /// Set to true when either the product list or the electronic service address list fails to
        /// load, so it cannot tell the caller which of the two failed.
        /// </summary>
        public bool FailedToLoadSuperProducts { get; set; }
        public IEnumerable<IElectronicServiceAddress> ElectronicServiceAddresses { get; set; }
        public string AuthenticationToken { get; set; }
    }

    [RegisterProfiledType(typeof(ISuperannuationFundContainerService))]
    [EndpointContract(typeof(ISuperannuationFundContainerService))]
    public class SuperannuationFundContainerService : ObjectContainerBusinessServiceBase<SuperannuationFundContainer, ISuperannuationFundContainer>, ISuperannuationFundContainerService
    {
        public SuperannuationFundContainerService(ICompanyFile cf)
            : base(cf)
        { }

        public API.ICompositeObject<ISuperannuationFundContainer> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool loadSuperProducts)
        {
            // Calls the base two-argument overload, which ends up in the SetupContainerObjectById
            // override below and so fills SuperannuationFund before the optional lists are added.
            var compositeContainer = GetCompositeObjectById(objectSetVersions, id);
            if (loadSuperProducts)
            {
                GetSuperannuationProducts(compositeContainer.ObjectContainer);
                GetElectronicServiceAddresses(compositeContainer.ObjectContainer);
            }
            return compositeContainer;
        }

        public API.ICompositeObject<ISuperannuationFundContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, bool loadSuperProducts)
        {
            // Same as the by-id overload but starts from a fresh container, so SuperannuationFund
            // is not loaded here.
            var compositeContainer = GetCompositeObject(objectSetVersions);
            if (loadSuperProducts)
            {
                GetSuperannuationProducts(compositeContainer.ObjectContainer);
                GetElectronicServiceAddresses(compositeContainer.ObjectContainer);
            }
            return compositeContainer;
        }
        
        
        #region Service-specific Private Methods
        protected override void SetupContainerObjectById(SuperannuationFundContainer container, int id)
        {
            GetSuperannuationFund(container, id);
        }

        protected override IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> PerformProcessing(IDataContext session, VALNEVIK.Huxley.Services.API.Validation.IValidationContext context, ISuperannuationFundContainer container, bool ignoreWarnings)
        {
            // With no fund there is nothing to send, so the bridge is not called and an empty,
            // non-null result set is returned.
            if (container.SuperannuationFund == null)
            {
                return Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();
            }       

            // The container and the ignoreWarnings flag go to the bridge operation
            // "InvokeSuperannuationFundProcess", which supplies the validation results returned
            // below.
            var response = ARLiveBridge.RunNewStack.Execute<SuperFundDetailProcessReturn>("InvokeSuperannuationFundProcess", CompanyFile, container, ignoreWarnings) ;
            if (response == null)
            {
                throw new InvalidOperationException("SuperannuationFund container service returned no value");
            }

            return response.ValidationResults;
        }

        protected override void PreValidateContainer(ISuperannuationFundContainer container)
        {
            // Rejects a container without a fund by throwing ArgumentException naming the
            // container parameter, the same null case that PerformProcessing answers with an empty
            // result.
            if (container.SuperannuationFund == null)
            {
                throw new ArgumentException(@"You must provide a SuperannuationFund to process", nameof(container));
            }
        }
              
        #endregion

        #region Used by Pay-related Services

        /// <summary>
        /// Internal so that pay-related services can fill a container by id; the base setup must
        /// run first, then the fund is read by the same id.
        /// </summary>
        internal void GetSuperannuationFund(SuperannuationFundContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var service = CreateService<ISuperannuationFundService>();
            container.SuperannuationFund = service.GetItemById(id);     
        }

        #endregion

        #region Retrieve SuperannuationProducts for Payroll Process Screen

        private void GetSuperannuationProducts(ISuperannuationFundContainer container)
        {
            try
            {
                // The list is ordered by SuperannuationProductName and copied with ToList, so the
                // container holds a finished list rather than a deferred query. Only
                // HuxleyMPoweredServicesException is caught; any other exception propagates, and
                // on failure SuperannuationProducts keeps its earlier value.
                container.SuperannuationProducts = ARLiveBridge.RunNewStack.Execute<IEnumerable<ISuperannuationProduct>>("InvokeGetSuperannuationProductList", CompanyFile).OrderBy(a => a.SuperannuationProductName).ToList();
            }
            catch (HuxleyMPoweredServicesException)
            {
                container.FailedToLoadSuperProducts = true;
            }
        }

        private void GetElectronicServiceAddresses(ISuperannuationFundContainer container)
        {
            try
            {
                // Ordered by Alias and copied with ToList; a HuxleyMPoweredServicesException here
                // sets the same flag the product lookup uses.
                container.ElectronicServiceAddresses = ARLiveBridge.RunNewStack.Execute<IEnumerable<IElectronicServiceAddress>>("InvokeGetElectronicServiceAddressList", CompanyFile).OrderBy(a => a.Alias).ToList();
            }
            catch (HuxleyMPoweredServicesException)
            {
                container.FailedToLoadSuperProducts = true;
            }
        }

        #endregion
    }

    public class SuperFundDetailProcessReturn
    {
        public SuperFundDetailProcessReturn()
        {
            // Starting with an empty sequence means a return object whose results are never
            // assigned still gives PerformProcessing an empty set rather than null.
            ValidationResults = Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();
        }

        public IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult> ValidationResults { get; set; }
    }

}
