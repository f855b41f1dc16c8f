/*
 * Standard container service for the employment classification list, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEmploymentClassificationListContainerService : IObjectContainerBusinessService<IEmploymentClassificationListContainer>
    {
    }
}
