// Stand-in for the product's API model (VALNEVIK.Huxley.API.Configuration): the product profile enums.
namespace VALNEVIK.Huxley.API.Configuration
{
    public enum ProductCode
    {
        Unknown,
        Default,
        Minimum,
        Core,
        Accounting,
        Premier,
        MobileRegister,
        InfoHub,
        Sage50UK
    }

    public enum ComplianceRegion
    {
        NotApplicable,
        Default,
        Global,
        Australia,
        NewZealand,
        Sage50UK
    }
}
