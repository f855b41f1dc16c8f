/*
 * Base contract for quick creation: Insert takes an aggregate-root entity and returns the same
 * type, and derived contracts add factories.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
    [ServiceContract]
    public interface IBaseEasyAddService<TEntity> : IService where TEntity : class, IAggregateRoot
    {
        [OperationContract(Name = "Insert(TEntity)")]
        TEntity Insert(TEntity entity);
    }
}
