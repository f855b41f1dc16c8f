// Stand-in for the service layer (VALNEVIK.Huxley.Services.API.Combine).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Combine;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.Services.API.Combine
{
    public interface ISAPICombineCardsService : ICombineCardsService
    {
        void CombineCards(IDataContext session, ICardPair cardPair);
    }
}
