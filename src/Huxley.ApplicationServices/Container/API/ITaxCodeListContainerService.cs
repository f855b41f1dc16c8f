/*
 * A plain container service, not a business service, for the tax code list container.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ITaxCodeListContainerService : IObjectContainerService<ITaxCodeListContainer>
    {
    }
}
