/*
 * Uses the generic business service for rule-list containers unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsRuleListContainerService : IObjectContainerBusinessService<IBankFeedsRuleListContainer>
    {
    }
}
