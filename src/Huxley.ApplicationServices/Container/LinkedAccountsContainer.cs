/*
 * Carries default account settings together with a list of accounts. Any caller can set
 * DefaultAccountSetting, but AccountList can only be set from within this assembly.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class LinkedAccountsContainer : ILinkedAccountsContainer
    {
        public List<IDefaultAccountSetting> DefaultAccountSetting { get; set; }
        public List<IAccount> AccountList { get; internal set; }
    }
}
