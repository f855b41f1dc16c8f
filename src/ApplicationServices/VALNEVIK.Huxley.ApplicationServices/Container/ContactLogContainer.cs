/*
 * Serializable holder for a single IContactLog, which ContactLogContainerService loads, creates
 * and saves.
 */
using System;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [Serializable]
  public class ContactLogContainer : IContactLogContainer
  {
    public IContactLog ContactLog { get; set; }
  }
}
