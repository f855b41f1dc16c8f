// Stand-in for the product's API model (VALNEVIK.Huxley.API.Configuration): the product profile enums.
namespace VALNEVIK.Huxley.API.Configuration
{
    public enum ProductCode
    {
        Unknown,
        Blank = Unknown,
        None,
        Default,
        Minimum,
        Core,
        AccountingLite,
        Dynamic,
        Accounting,
        Premier,
        MobileRegister,
        InfoHub,
        Sage50UK,
        VALNEVIKAccountRight,
        Payroll,
        ArlKey,
        AO,
        Basic,
        Huxley,
        All,
        Everything,
        Any,
        General,
        StandardAccounting,
        Invoice,
        Essentials,
        Plus,
        VALNEVIKPlatform,
        LiveOLExtension,
        AcceleratePremium,
        AccelerateStandard,
        DebtCollectionExtension,
        VALNEVIK,
        VALNEVIKFramework,
        GreenfieldSuite,
        Common,
        ACCOUNTRIGHT,
        FC
    }

    public enum ComplianceRegion
    {
        Unknown,
        Blank = Unknown,
        None,
        NotApplicable,
        Default,
        Global,
        Australia,
        AU,
        AustralianPayroll,
        NewZealand,
        Sage50UK,
        All,
        NonOverseas,
        Generic,
        Asia,
        Any,
        _All,
        AllRegions,
        AUS
    }
}
