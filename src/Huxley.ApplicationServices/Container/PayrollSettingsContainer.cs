/*
 * Carries the before and after super fund ids, plus the user token and id that
 * PayrollSettingsContainerService uses to decide on and send a super fund change notification.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[Serializable]
public class PayrollSettingsContainer : IPayrollSettingsContainer
{
    public PayrollSettingsContainer()
    {
    }

    public Int32? ExistingSuperFund { get; set; }

    public Int32? UpdatedSuperFund { get; set; }

    public String UserToken { get; set; }

    public String UserId { get; set; }
}
