using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.PresentationDomain.Container;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    /// Provides several methods to ease handling of Object Containers except that no Linq data is included for processing.
    /// </summary>
    /// <typeparam name="TContainerClass">The class that implements the interface (eg. <code>CustomerDetailsObjectContainerService</code>)</typeparam>
    /// <typeparam name="TContainerInterface">The interface that is implemented by the class (eg. <code>ICustomerDetailsObjectContainer</code>) </typeparam>
    public abstract class ObjectContainerBusinessServiceBase<TContainerClass, TContainerInterface> : ObjectContainerProcessServiceBase<TContainerClass, TContainerInterface>, IObjectContainerBusinessService<TContainerInterface>
        where TContainerClass : class, TContainerInterface, new()
        where TContainerInterface : class, IObjectContainer
    {
        /// <summary>
        /// Initializes a new instance of the ObjectContainerBusinessServiceBase class. 
        /// </summary>
        /// <param name="cf">Interface to a single company file</param>
        protected ObjectContainerBusinessServiceBase(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Wraps the GetCompositeObject and calls SetupContainerObjectById from the derived class.
        /// </summary>
        /// <param name="objectSetVersions">The <see cref="IEnumerable{IObjectSetVersion}"/> that contains the set components</param>
        /// <param name="id">The Business Objects id</param>
        /// <returns>Successful <see cref="ICompositeObject{TContainerInterface}"/> or <code>null</code> if failed</returns>
        /// <remarks>Transaction scope is set for any current sets because this is an initial load.</remarks>
        public ICompositeObject<TContainerInterface> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // The unit of work covers both building the composite and the derived setup hook, so
            // they share one scope. The using block disposes it on every return path, including
            // the early returns.
            using (((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(true))
            {
                ICompositeObject<TContainerInterface> compositeObject = GetCompositeObject(objectSetVersions);
                if (compositeObject == null)
                {
                    // A null composite is passed straight back and no setup hook runs.
                    return null;
                }

                // The as cast yields null when the container is not a TContainerClass; such a
                // composite is returned unchanged, without SetupContainerObjectById.
                var container = compositeObject.ObjectContainer as TContainerClass;
                if (container == null)
                {
                    return compositeObject;
                }

                SetupContainerObjectById(container, id);

                return compositeObject;
            }
        }

        /// <summary>
        /// Creates an contrainer Object and then calls SetupContainerObjectById from the derived class.
        /// </summary>
        /// <param name="id">The Business Objects id</param>
        /// <remarks>Called by a Connected composite so existing scope is used.</remarks>
        public TContainerInterface GetContainerObjectById(int id)
        {
            // Unlike GetCompositeObjectById, no unit of work is opened here, so the hook runs in
            // whatever scope the caller already holds. The new() constraint is what lets the base
            // build the container itself.
            var container = new TContainerClass();
            SetupContainerObjectById(container, id);
            return container;
        }

        /// <summary>
        /// Hook that provides enhanced container setup when table is in 'Update' mode and the User selects 'New'. This method is called by the derive class implemetation.
        /// </summary>
        /// <param name="container">The composite object container</param>
        /// <param name="id">The Business Objects id</param>
        protected virtual void SetupContainerObjectById(TContainerClass container, int id)
        {
        }

        /// <summary>
        /// Wraps the GetCompositeObject and calls SetupContainerObjectNewContainer from the derived class.
        /// </summary>
        /// <param name="objectSetVersions">The <see cref="IEnumerable{T}" /> that contains the set components</param>
        /// <returns>Successful <see cref="ICompositeObject{TContainerInterface}"/> or <code>null</code> if failed</returns>
        /// <remarks>Transaction scope is set for any current sets because this is an initial load.</remarks>
        public virtual ICompositeObject<TContainerInterface> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            // Same scope rule as GetCompositeObjectById: one unit of work spans the load and
            // SetupContainerObjectNewContainer, and it is disposed on every return.
            using (((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(true))
            {
                ICompositeObject<TContainerInterface> compositeObject = GetCompositeObject(objectSetVersions);
                if (compositeObject == null)
                {
                    return null;
                }

                // Containers that are not a TContainerClass skip the new-container hook and are
                // returned as loaded.
                var container = compositeObject.ObjectContainer as TContainerClass;
                if (container == null)
                {
                    return compositeObject;
                }

                SetupContainerObjectNewContainer(container);

                return compositeObject;
            }
        }

        /// <summary>
        /// Created an Object Container and then calls SetupContainerObjectNewContainer from the derived class.
        /// </summary>
        /// <remarks>Called by a Connected composite so existing scope is used.</remarks>
        public TContainerInterface GetNewContainer()
        {
            // Opens no unit of work; setup runs inside the caller's existing scope.
            var container = new TContainerClass();
            SetupContainerObjectNewContainer(container);
            return container;
        }

        /// <summary>
        /// Hook that provides custom container setup. This method is called by the derive class implemetation.
        /// </summary>
        /// <param name="container">The composite object container</param>
        public virtual void SetupContainerObjectNewContainer(TContainerClass container)
        {
        }
    }
}
