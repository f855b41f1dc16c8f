/*
 * Declares the form's container service, which adds no members to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintSuperannuationChoiceFormContainerService : IObjectContainerBusinessService<IPrintSuperannuationChoiceFormContainer>
    {
    }
}
