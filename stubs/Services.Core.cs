// Stand-in for the service layer's service base (VALNEVIK.Huxley.Services.Core).
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.Services.Core
{
    public abstract class Service : IService
    {
        protected Service(ICompanyFile companyFile)
        {
            CompanyFile = (ISAPICompanyFile)companyFile;
        }

        public ISAPICompanyFile CompanyFile { get; private set; }

        public IApplication Application
        {
            get { return CompanyFile.Application; }
        }

        ICompanyFile IService.CompanyFile
        {
            get { return CompanyFile; }
        }
    }
}
