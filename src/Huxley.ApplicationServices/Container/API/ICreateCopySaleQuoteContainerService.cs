
/*
 * Binds the generic business service to ICreateCopyContainer and adds no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICreateCopySaleQuoteContainerService : IObjectContainerBusinessService<ICreateCopyContainer>
    {

    }
}
