// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services.Combine).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Combine
{
    public interface ICombineCardsService : IService
    {
        ICardPair GetNewCardPair();
    }
}
