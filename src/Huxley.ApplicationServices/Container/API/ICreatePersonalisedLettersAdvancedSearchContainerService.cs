/*
 * Uses the process service for the letters search container unchanged, with no added members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICreatePersonalisedLettersAdvancedSearchContainerService : IObjectContainerProcessService<ICreatePersonalisedLettersAdvancedSearchContainer>
    {
    }
}
