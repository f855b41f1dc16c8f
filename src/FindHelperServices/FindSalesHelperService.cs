using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    #region FindSalesHelper
    /// <summary> Provides methods to GetAllSalesList for allocation from consuming application GUI. </summary>
    [RegisterProfiledType(typeof(IFindSalesHelperService))]
    [EndpointContract(typeof(IFindSalesHelperService))]
    public class FindSalesHelperService : IFindSalesHelperService
    {
        #region Private Members
        /// <summary>
        /// Both services come from the same company file's Application, so card lookups and sale
        /// events read the same file.
        /// </summary>
        private readonly ICompanyFile _companyFile;
        private readonly ISaleEventService _saleEventService;
        private readonly ICardService _cardService;
        #endregion
        #region Constructors
        /// <summary> Initializes a new instance of the FindSalesHelperService class. </summary>
        /// <param name="companyFile">Interface to a single company file</param>
        public FindSalesHelperService(ICompanyFile companyFile)
        {
            _companyFile = companyFile;
            _saleEventService = companyFile.Application.CreateService<ISaleEventService>(companyFile);
            _cardService = companyFile.Application.CreateService<ICardService>(companyFile);
        }
        #endregion Constructors

        /// <summary>
        /// Returns details of all Sales in the referenced Company File.
        /// </summary>
        /// <returns></returns>
        public List<IFindSalesHelperObject> GetAllSalesList()
        {
            List <IFindSalesHelperObject> allSales = new List<IFindSalesHelperObject>();
            string cardName = "";
            ICard card = null;
            // Produces one entry per sale event, in the order GetAllItems yields them; with no
            // sales the result is an empty list, not null.
            foreach (ISaleEvent sale in _saleEventService.GetAllItems())
            {                               
                if (sale.CardId.HasValue)
                {
                    // Cards are fetched one at a time per sale, so sales sharing a CardId each
                    // trigger their own lookup.
                    card = _cardService.GetItemById(sale.CardId.Value);
                    if (card != null)
                    {
                        cardName = card.Name;
                    }
                    else
                    {
                        // A CardId that resolves to no card aborts the whole listing; the caller
                        // gets the exception and no partial list.
                        throw new HuxleyServiceException(ExceptionCodes.EntityDataInvalid, "Card not found with given CardId",sale.CardId);
                    }
                }
                else
                {
                    // cardName lives outside the loop, so it must be reset here or a sale with no
                    // card would show the previous sale's card name.
                    cardName = "";
                }
                allSales.Add(new FindSalesHelperObject
                {
                    SaleId = sale.Id,
                    SaleEventId = sale.EventId,
                    Amount = sale.Amount.Value,
                    CardName = cardName
                });

            }

            return allSales;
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
