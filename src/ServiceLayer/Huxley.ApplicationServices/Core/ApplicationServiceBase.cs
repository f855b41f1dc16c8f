/*
 * Non-generic base for services tied to one company file: it hands the file's Application to
 * ServiceBase and keeps the file itself for derived services.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    public abstract class ApplicationServiceBase : ServiceBase
    {
        #region Dependencies
        /// <summary>
        /// The null check means a null company file passes a null Application on instead of failing
        /// here.
        /// </summary>
        protected ApplicationServiceBase(ICompanyFile cf)
            : base(cf != null ? cf.Application : null)
        {
            CompanyFile = cf;
        }
        #endregion Dependencies
        #region Public properties
        public ICompanyFile CompanyFile { get; private set; }
        #endregion Public properties
    }
}
