using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    #region FindPurchasesHelper
    /// <summary> Provides methods to GetAllPurchasesList for allocation from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IFindPurchasesHelperService))]
    [EndpointContract(typeof(IFindPurchasesHelperService))]
    public class FindPurchasesHelperService : IFindPurchasesHelperService
    {
        #region Private Members
        /// <summary>
        /// Both services come from the same company file's Application, so card lookups and
        /// purchase events read the same file.
        /// </summary>
        private readonly ICompanyFile _companyFile;
        private readonly IPurchaseEventService _purchaseEventService;
        private readonly ICardService _cardService;
        #endregion

        #region Constructors
        /// <summary> Initializes a new instance of the FindPurchasesHelperService class. </summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public FindPurchasesHelperService(ICompanyFile companyFile)
        {
            _companyFile = companyFile;
            _purchaseEventService = companyFile.Application.CreateService<IPurchaseEventService>(companyFile);
            _cardService = companyFile.Application.CreateService<ICardService>(companyFile);
        }
        #endregion Constructors

        /// <summary>
        /// Returns the details of all Purchases in the referenced Company File.
        /// </summary>
        /// <returns></returns>
        public List<IFindPurchasesHelperObject> GetAllPurchasesList()
        {
            List<IFindPurchasesHelperObject> allPurchases = new List<IFindPurchasesHelperObject>();
            string cardName = "";
            ICard card = null;
            // Produces one entry per purchase event, in the order GetAllItems yields them; with no
            // purchases the result is an empty list, not null.
            foreach (IPurchaseEvent purchase in _purchaseEventService.GetAllItems())
            {               
                if (purchase.CardId.HasValue)
                {
                    // Cards are fetched one at a time per purchase, so purchases sharing a CardId
                    // each trigger their own lookup.
                    card = _cardService.GetItemById(purchase.CardId.Value);
                    if (card != null)
                    {
                        cardName = card.Name;
                    }
                    else
                    {
                        // A CardId that resolves to no card aborts the whole listing; the caller
                        // gets the exception and no partial list.
                        throw new HuxleyServiceException(ExceptionCodes.EntityDataInvalid, "Card not found with given CardId",purchase.CardId);
                    }
                }
                else
                {
                    // cardName lives outside the loop, so it must be reset here or a purchase with
                    // no card would show the previous purchase's card name.
                    cardName = "";
                }
                allPurchases.Add(new FindPurchasesHelperObject
                {
                    PurchaseId = purchase.Id,
                    PurchaseEventId = purchase.EventId,
                    Amount = purchase.Amount.Value,
                    CardName = cardName
                });
            }
            return allPurchases;
        }
        #region Public Properties

        /// <summary> The ICompanyFile interface for the Company File being worked with. </summary>
        public ICompanyFile CompanyFile
        {
            get { return _companyFile; }
        }

        /// <summary> The IApplication interface for the Company File being worked with. </summary>
        public IApplication Application
        {
            get { return _companyFile.Application; }
        }
        #endregion Public Properties
    }
    #endregion
}
