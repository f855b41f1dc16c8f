using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace ApplicationServices.Tests
{
    /// <summary>Opens a company file as the desktop client does: in memory, with an AccountRight (Australia) profile unless told otherwise.</summary>
    internal static class TestCompanyFile
    {
        public static CompanyFile Open(ProductCode productCode = ProductCode.Accounting, ComplianceRegion region = ComplianceRegion.Australia)
        {
            return new CompanyFile(productCode, region);
        }

        public static T Service<T>(this CompanyFile companyFile)
        {
            return companyFile.Application.CreateService<T>(companyFile);
        }
    }
}
