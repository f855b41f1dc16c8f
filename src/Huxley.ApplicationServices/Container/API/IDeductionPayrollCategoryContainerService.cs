/*
 * Uses the generic business service for deduction categories unchanged, adding no members.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IDeductionPayrollCategoryContainerService : IObjectContainerBusinessService<IDeductionPayrollCategoryContainer>
    {
    }
}
