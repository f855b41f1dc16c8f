/*
 * Holds one account with its balance and registers, or a list of accounts, plus decimal values
 * before and after conversion, a profit split status, and a flag matching the delete option of
 * IAccountContainerService.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAccountContainer : IObjectContainer
    {
        IAccount Account { get; set; }
        List<IAccount> AccountList { get; set; }
        IAccountBalance AccountBalance { get; set; }
        IList<IAccountRegister> AccountRegisters { get; set; }
        decimal? PreConvertUnlistedValue { get; set; }
        decimal? PostConvertUnlistedValue { get; set; }
        ProfitSplitStatus ProfitSplitStatus { get; set; }
        bool IgnoreHeaderAccountDeleteRegisterValuesRule { get; set; }
    }
}
