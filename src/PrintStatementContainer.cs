/*
 * Serializable data holder for the statement screens. It carries the print and email summary
 * lists, the delivery-method list, the current print and email statement types, the user's
 * properties, and one property name and value to save.
 */
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [System.Serializable]
    public class PrintStatementContainer : IPrintStatementContainer
    {
        #region Constructors (1)

        /// <summary>
        /// Both lists start empty, so a new container never exposes null lists.
        /// </summary>
        public PrintStatementContainer()
        {
            PrintStatementList = new List<IPrintStatementsSummary>();
            EmailStatementList = new List<IPrintStatementsEmailSummary>();
        }

        #endregion

        #region Properties (8)

        public IList<IPrintStatementsSummary> PrintStatementList { get; internal set; }

        public IList<IPrintStatementsEmailSummary> EmailStatementList { get; internal set; }

        public IEnumerable<ICustomList> CustomList { get; internal set; }

        public int? CurrentPrintStatementType { get; set; }

        public int? CurrentEmailStatementType { get; set; }

        public IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }

        /// <summary>
        /// PrintStatementContainerService.PerformProcessing saves this name and value as a string
        /// user property for the current user.
        /// </summary>
        public string CurrentUserPropertyName { get; set; }

        public string CurrentUserPropertyValue { get; set; }

        #endregion
    }
}
