/*
 * Serializable holder for employment classification summaries. Its single settable property is
 * null until the matching service fills it during setup.
 */
#region using

using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System.Collections.Generic;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

#endregion
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class EmploymentClassificationListContainer : IEmploymentClassificationListContainer
    {
        #region IEmploymentClassificationListContainer Members
        public IEnumerable< IEmploymentClassificationSummary > EmploymentClassifications { get; set; }

        #endregion
    }
}
