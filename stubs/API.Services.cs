// Stand-in for the product's API model (VALNEVIK.Huxley.API.Services).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services
{
    public interface IContactLogService : IBusinessObjectService<IContactLog>
    {
        IContactLog GetNewItem(int cardId);
    }
}
