// Stand-in for the business layer's entity classes (VALNEVIK.Huxley.BusinessLayer.Entities): where this code names one, it is the generic
// entity under that name (the company file's entities of that contract are instances of it), its members read through the contract.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class CompanyPreferences : GenericEntity
    {
        internal bool UseMultiCurrency { get { return ((IIntCompanyPreferences)this).UseMultiCurrency; } }

        internal bool UseLiveCurrencyRates { get { return ((IIntCompanyPreferences)this).UseLiveCurrencyRates; } }
    }

    /// <summary>The business layer's account: its parent and chart level under the names the business layer gives them.</summary>
    public class Account : GenericEntity
    {
        public int? ParentPtr
        {
            get { return ((IAccount)this).ParentAccountId; }
            set { ((IAccount)this).ParentAccountId = value; }
        }

        public short ChartLevel
        {
            get { return (short)((IAccount)this).Level; }
            set { ((IAccount)this).Level = value; }
        }
    }
}
