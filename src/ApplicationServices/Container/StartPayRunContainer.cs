/*
 * Wraps the parameters for starting a pay run behind IStartPayRunContainer. No constructor assigns
 * them, so they stay null until set.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.DTO;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class StartPayRunContainer : IStartPayRunContainer
    {
        #region Implementation of IStartPayRunContainer

        public IPayRunParameters PayRunParameters { get; set; }

        #endregion

    }
}
