namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using API.ValueObjects;
    using ApplicationServices.Container.API;
    using API.Core;
    using System;

    /// <summary>
    /// Marked serializable, so any member added to this container must itself be serializable.
    /// </summary>
    [Serializable]
    public class PostLoginContainer : IPostLoginContainer
    {
        /// <summary>
        /// Gets or sets a value indicating whether [Prompt Assign User Roles].
        /// </summary>
        /// <value>
        /// <c>true</c> if [prompt assign user roles]; otherwise, <c>false</c>.
        /// </value>
        public bool PromptAssignUserRoles
        {
            get;
            set;
        }
    }
}
