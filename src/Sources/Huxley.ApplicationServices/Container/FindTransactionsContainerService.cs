/*
 * Defines an empty, serializable container for finding transactions, and a service that prepares
 * it. The service first runs the base setup, then sets default accounts, then requests lookup
 * values for six set types.
 */
using System;
using API = VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Declares no members of its own. It exists only to implement IFindTransactionsContainer and
    /// to be the concrete type that the generic base service builds.
    /// </summary>
    [Serializable]
    public class FindTransactionsContainer : IFindTransactionsContainer
    {
    }

    [RegisterProfiledType(typeof(IFindTransactionsContainerService))]
    [EndpointContract(typeof(IFindTransactionsContainerService))]
    public class FindTransactionsContainerService : ObjectContainerBusinessServiceBase<FindTransactionsContainer, IFindTransactionsContainer>, IFindTransactionsContainerService
    {

       public FindTransactionsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

     

        /// <summary>
        /// The base setup runs first, so the default accounts and lookups below are applied on top
        /// of whatever it prepares.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<FindTransactionsContainer> composite)
        {
            //setup base stuff first
            base.SetupCompositeObject(composite);

            SetDefaultAccounts(composite);

            SetLookupValues(composite, SetType.PURCHASE_TRX);
            SetLookupValues(composite, SetType.S_TERM);
            SetLookupValues(composite, SetType.PURCH_CAT_VAT);


            SetLookupValues(composite, SetType.APPLICATION_SCENARIO);

            SetLookupValues(composite, SetType.SALES_COMPONENT);
            SetLookupValues(composite, SetType.PURCHASE_COMPONENT);
        }


    }

}
