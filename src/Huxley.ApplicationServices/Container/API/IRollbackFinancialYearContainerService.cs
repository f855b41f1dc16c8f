/*
 * Declares the rollback financial year service, which adds nothing to its base.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRollbackFinancialYearContainerService : IObjectContainerBusinessService<IRollbackFinancialYearContainer>
    {
    }
}
