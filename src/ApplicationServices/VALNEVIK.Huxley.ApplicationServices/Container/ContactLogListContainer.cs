/*
 * Serializable, memberless container for the contact log list; its service adds contact-log lookup
 * values to the composite.
 */
using System;

using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [Serializable]
  public class ContactLogListContainer : IContactLogListContainer
  {
  }
}
