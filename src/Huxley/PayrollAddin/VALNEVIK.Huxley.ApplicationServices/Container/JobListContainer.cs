#region using

using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

#endregion
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// Jobs is empty, never null, until ResetJobList is called.
    /// </summary>
    [Serializable]
    public class JobListContainer : IJobListContainer
    {
        #region Member Variables
        private readonly List<IJobSummary> _jobList = new List<IJobSummary>();
        #endregion

        #region IJobListContainer Members

        /// <summary>
        /// Gets this container's job list.
        /// </summary>
        public IEnumerable< IJobSummary > Jobs
        {
            get
            {
                // Returns the backing list itself, so a holder sees later ResetJobList changes.
                return _jobList;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the job list using a new list of JobSummary objects.
        /// </summary>
        /// <param name="list">The list of JobSummary objects to use to replace the current job list.</param>
        public void ResetJobList( IEnumerable< IJobSummary > list )
        {
            // Replaces rather than appends: clearing first leaves exactly the given jobs,
            // duplicates included.
            _jobList.Clear();
            _jobList.AddRange( list );
        }

        #endregion
    }
}
