/*
 * Serializable data holder that pairs an email message with its content delivery setting for the
 * email container service.
 */
using VALNEVIK.Huxley.API.Entities.SendEmail;
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class EmailContainer : IEmailContainer
	{
		public IEmailMessage EmailMessage { get; set; }
		public ContentDelivery ContentDelivery { get; set; }
	}
}
