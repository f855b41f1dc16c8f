/*
 * Factory returning a new onboarding API client, with its own token cache, for a company file.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Flare.Common;

public static class FlareServiceUtil
{
    public static IFlareOnboardingApiClient CreateFlareOnboardingApiClient(ICompanyFile companyFile)
    {
        return new FlareOnboardingApiClient(companyFile);
    }
}
