/*
 * Holds a serializable list of account summaries that ResetAccountList replaces as a whole and the
 * Accounts property hands out as the same underlying list.
 */
#region

using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class AccountListContainer : API.IAccountListContainer
    {
        private readonly List<IAccountsSummary> _accountList = new List<IAccountsSummary>();

        public IEnumerable<IAccountsSummary> Accounts
        {
            get { return _accountList; }
        }

        /// <summary>
        /// Clear runs before AddRange, so each call replaces the contents instead of appending. The
        /// field itself is never reassigned, so earlier readers of Accounts see the new contents. A
        /// null list throws from AddRange after the list has already been emptied.
        /// </summary>
        public void ResetAccountList(IEnumerable<IAccountsSummary> list)
        {
            _accountList.Clear();
            _accountList.AddRange(list);
        }
    }
}
