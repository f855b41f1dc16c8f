namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using System;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;

	/// <summary>
	/// This is the implementation of the service contract interface.
	/// </summary>
	[Serializable]
	public class DeclareStpPayRunContainer : IDeclareStpPayRunContainer
	{
		/// <summary>
		/// Gets or sets the payrun identifier.
		/// </summary>
		/// <value>The payrun identifier.</value>
		public Guid PayrunId { get; set; }

		/// <summary>
		/// Gets or sets the access token.
		/// </summary>
		/// <value>
		/// The access token.
		/// </value>
		public string AuthToken { get; set; }

		/// <summary>
		/// Gets or sets the name of employer who made declaration
		/// </summary>
		public string DeclarerName { get; set; }

		/// <summary>
		/// Gets or sets the role of employer who made declaration.
		/// </summary>
		public string UserRole { get; set; }

	}
}
