/*
 * Serializable settings for the Fair Work information statement: the opt-in flag, the invite-only
 * onboarding flag, and a user token and user id.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class FairWorkInfoStatementSettingContainer : IFairWorkInfoStatementSettingContainer
    {
        public bool IsFwisOptedIn { get; set; }
        public string UserToken { get; set; }
        public string UserId { get; set; }
        public bool IsInviteOnlyOnboardingEnabled { get; set; }
    }
}
