using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Entities;
 using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Holds data only. No property is initialised, so lists, dictionaries and strings start as
	/// null until a caller assigns them.
	/// </summary>
	public class PrintAdvicesEmailContainer : IPrintAdvicesEmailContainer
	{
		/// <summary>
		/// Gets or sets the printing document action.
		/// </summary>
		/// <value>
		/// The printing document action.
		/// </value>
		public DocumentAction PrintingDocumentAction { get; set; }


        /// <summary>
        /// Gets or sets the print advices email list.
        /// </summary>
        /// <value>
        /// The print advices email list.
        /// </value>
        public List<IPrintAdvicesEmailSummary> PrintAdvicesEmail { get; set; }

        /// <summary>
        /// Has no default instance, so it is null until assigned.
        /// </summary>
        public List<IPrintAdvicesSummary> PrintAdvicesSummary { get; set; }

        public PrintAdvicesEmailPaymentTypeFilter PrintAdvicesEmailPaymentTypeFilter { get; set; }

		/// <summary>
		/// Gets or sets the user property string list.
		/// </summary>
		/// <value>
		/// The user property string list.
		/// </value>
		public Dictionary<string, string> UserPropertyStringList { get; set; }

		/// <summary>
		/// Gets or sets the current user property list.
		/// </summary>
		/// <value>
		/// The current user property list.
		/// </value>
		public IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [is update user property].
		/// </summary>
		/// <value>
		/// <c>true</c> if [is update user property]; otherwise, <c>false</c>.
		/// </value>
		public bool IsUpdateUserProperty { get; set; }

		/// <summary>
		/// Gets or sets the name of the current user property.
		/// </summary>
		/// <value>
		/// The name of the current user property.
		/// </value>
		public string CurrentUserPropertyName { get; set; }

		/// <summary>
		/// Gets or sets the current user property value.
		/// </summary>
		/// <value>
		/// The current user property value.
		/// </value>
		public string CurrentUserPropertyValue { get; set; }

        /// <summary>
        /// Stored as a plain int, so any integer can be assigned, and this class applies no range
        /// check.
        /// </summary>
        public int CurrentPaymentType { get; set; }
    }
}
