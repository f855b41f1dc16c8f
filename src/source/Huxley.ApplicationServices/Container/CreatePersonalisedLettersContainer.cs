/*
 * Serializable holder for the custom list collections, one per list type, that the advanced search
 * container service fills.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class CreatePersonalisedLettersAdvancedSearchContainer : ICreatePersonalisedLettersAdvancedSearchContainer
	{
		#region Properties

		/// <summary>
		/// The setters are internal, so only code in this assembly can assign the lists.
		/// </summary>
		public IEnumerable<ICustomList> EmployeeCustomLists { get; internal set; }

		public IEnumerable<ICustomList> CustomerCustomLists { get; internal set; }

		public IEnumerable<ICustomList> SupplierCustomLists { get; internal set; }

		public IEnumerable<ICustomList> PersonalCustomLists { get; internal set; }
		#endregion
	}
}
