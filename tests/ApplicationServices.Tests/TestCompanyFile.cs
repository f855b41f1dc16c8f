using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Services.Core;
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
            // Resolved on every call through the file's application and bound to this file;
            // nothing is cached here.
            return companyFile.Application.CreateService<T>(companyFile);
        }

        /// <summary>A new entity from the entity's business service.</summary>
        public static T New<T>(this CompanyFile companyFile) where T : class
        {
            return companyFile.Service<IBusinessObjectService<T>>().GetNewItem();
        }

        /// <summary>A new entity, stored through the entity's business service.</summary>
        public static T Stored<T>(this CompanyFile companyFile, T item = null) where T : class
        {
            // With no item given, a fresh one from GetNewItem is inserted; callers get back what
            // InsertItem returns, not necessarily the instance passed in.
            return companyFile.Service<IBusinessObjectService<T>>().InsertItem(item ?? companyFile.New<T>());
        }
    }
}
