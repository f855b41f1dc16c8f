using System.Collections.Generic;
using VALNEVIK.Brivodex.API.Enums;
using VALNEVIK.Brivodex.Presentation.API.PresentationEntities;
using VALNEVIK.Brivodex.API.Configuration;
using VALNEVIK.Brivodex.ApplicationServices.Container.API;
using VALNEVIK.Brivodex.API.Entities;
 using VALNEVIK.Brivodex.ServiceModel;
using VALNEVIK.Brivodex.API.Core;
using VALNEVIK.Brivodex.ApplicationServices.Core;
using VALNEVIK.Brivodex.BusinessLayer.Framework.Core;
using VALNEVIK.Brivodex.Presentation.API;
using VALNEVIK.Brivodex.API.Services.Core;
using VALNEVIK.Brivodex.Services.API.EntityServices;
using VALNEVIK.Brivodex.DataAccessLayer.Data;
using VALNEVIK.Brivodex.API.Services;
using VALNEVIK.Brivodex.Utilities;
using VALNEVIK.Brivodex.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Brivodex.API.Core.Validation;
using VALNEVIK.Brivodex.PresentationDomain.PresentationEntities;

namespace VALNEVIK.Brivodex.ApplicationServices.Container
{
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

        public int CurrentPaymentType { get; set; }
    }
}
