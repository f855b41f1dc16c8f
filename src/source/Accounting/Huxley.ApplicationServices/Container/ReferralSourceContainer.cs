/*
 * Serializable container holding a single referral source entity, which its container service
 * reads and replaces.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ReferralSourceContainer : IReferralSourceContainer
    {
        public IReferralSource ReferralSource { get; set; }
    }
}
