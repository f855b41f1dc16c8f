/*
 * Business service contract that reads the company's send-email profiles: the default one, the one
 * tied to a default sender id, or the whole set. It also records which form was last used for a
 * form type.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface ICompanySendEmailProfileContainerService : IObjectContainerBusinessService<ICompanySendEmailProfileContainer>
    {
        ICompanySendEmailProfile GetCompanyDefaultSendEmailProfile();

        ICompanySendEmailProfile GetCompanySendEmailProfileByDefaultEmailSenderId(int defaultSenderId);

        IEnumerable<ICompanySendEmailProfile> GetCompanySendEmailProfiles();

        void SetStoredLastUsedFormsValue(CompanyDefaultFormType formType, string formName);
    }
}
