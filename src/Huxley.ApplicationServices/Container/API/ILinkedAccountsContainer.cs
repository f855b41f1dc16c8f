/*
 * Holds default account settings, which can be replaced, and a get-only account list.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ILinkedAccountsContainer : IObjectContainer
    {
        List<IDefaultAccountSetting> DefaultAccountSetting { get; set; }
        List<IAccount> AccountList { get; }
    }
}
