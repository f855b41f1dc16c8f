using System.ComponentModel;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>
    /// The view mode a user has chosen; its description is what the view-mode service returns.
    /// </summary>
    public enum ViewModeEnum
    {
        [Description("User")]
        User
    }
}
