/*
 * Declares the container for printing and emailing statements. It holds separate print and email
 * lists, the custom lists, the chosen statement types, and the current user property with its name
 * and value.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The customer statements to print or email, with the statement type last chosen for each.</summary>
    public interface IPrintStatementContainer : IObjectContainer
    {
        IList<IPrintStatementsSummary> PrintStatementList { get; }
        IList<IPrintStatementsEmailSummary> EmailStatementList { get; }
        IEnumerable<ICustomList> CustomList { get; }
        /// <summary>
        /// Nullable, so a container may carry no chosen print or email statement type.
        /// </summary>
        int? CurrentPrintStatementType { get; set; }
        int? CurrentEmailStatementType { get; set; }
        IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }
        string CurrentUserPropertyName { get; set; }
        string CurrentUserPropertyValue { get; set; }
    }
}
