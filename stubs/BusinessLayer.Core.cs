// Stand-in for the business layer's entities (VALNEVIK.Huxley.BusinessLayer.Core): the classes this layer casts to.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Core
{
    /// <summary>A linked (default) account of the company file: which account the product posts a kind of amount to.</summary>
    public class DefaultAccountSetting : IDefaultAccountSetting
    {
        public int Id { get; set; }
        public bool IsNew { get; set; }
        public DefaultAccountSettingType SettingType { get; set; }
        public int? AccountId { get; set; }
    }
}
