using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    /// Provides a base class used when defining a service that needs access to the Application (via ICompanyFile.Application).
    /// </summary>
    /// <typeparam name="TService">Service object to instanciate (auto fetch is performed)</typeparam>
    public abstract class ApplicationServiceBase<TService> : ApplicationServiceBase where TService : class, IService
    {
        /// <summary>
        /// Stays null until ObjectService is first read, then holds that instance for the life of
        /// this object.
        /// </summary>
        private TService objectService;

        protected ApplicationServiceBase(ICompanyFile cf) : base(cf) { }

        /// <summary>
        /// The object service regarding selected Business Object Entity.
        /// </summary>
        public TService ObjectService
        {
            get
            {
                if (objectService == null)
                {
                    // Built on first access only; later reads return the same instance. The direct
                    // cast throws InvalidCastException if the factory returns some other type.
                    objectService = (TService) CompanyFile.Application.CreateService(typeof(TService));
                }
                
                return objectService;
            }
        }
    }
}
