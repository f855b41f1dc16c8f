/*
 * Adds a get and a set of a stored form name string, keyed by CompanyDefaultFormType.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICompanyDefaultFormContainerService : IObjectContainerBusinessService<ICompanyDefaultFormContainer>
    {
        string GetStoredLastUsedFormsValue(CompanyDefaultFormType formType);

        void SetStoredLastUsedFormsValue(CompanyDefaultFormType formType, string formName);
    }
}
