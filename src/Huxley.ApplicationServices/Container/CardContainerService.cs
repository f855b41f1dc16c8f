using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The card details screen's container service: the card container service base, with the lookups the screen of each type of card
    /// offers (custom lists for every card; accounts and tax codes for customers and suppliers, price levels for customers, wages for employees).
    /// </summary>
    [RegisterProfiledType(typeof(ICardContainerService))]
    [EndpointContract(typeof(ICardContainerService))]
    public class CardContainerService : CardContainerServiceBase
    {
        public CardContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        internal override void LoadData(CompositeObjectBase<CardContainer> composite, CardType type)
        {
            SetLookupValues(composite, SetType.CustomList);
            if (type == CardType.Customer || type == CardType.Supplier)
            {
                SetLookupValues(composite, SetType.Account);
                SetLookupValues(composite, SetType.TaxCode);
            }
            if (type == CardType.Customer)
            {
                SetLookupValues(composite, SetType.PriceLevel);
            }
            if (type == CardType.Employee)
            {
                SetLookupValues(composite, SetType.WagesPayrollCategory);
            }
        }
    }
}
